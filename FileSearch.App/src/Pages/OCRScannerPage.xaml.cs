/*
 * Page code-behind: a button click captures the edited image as a JPEG and passes it to the view
 * model's detection command.
 */
using FileSearch.App.ViewModels;
using System;
using System.Runtime.CompilerServices;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OCRScannerPage : ContentPage
    {
        public OCRScannerPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the binding context is not an OCRScannerViewModel, the image is still captured but no
        /// command runs.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            var result = await EditedImage.GetImageAsJpgAsync(60, 0, 0);
            (BindingContext as OCRScannerViewModel)?.DetectarFotoCommand.Execute(result);
        }
    }
}
