/*
 * Opens a URL through the platform; a malformed string throws from the Uri constructor.
 */
using System;
using Valrotra.XamSupport.Interfaces;
using Xamarin.Forms;

namespace FileSearch.App.Services
{
    public class UrlOpener : IUrlOpener
    {
        public void OpenUrl(string Url)
        {
            Device.OpenUri(new Uri(Url));
        }
    }
}
