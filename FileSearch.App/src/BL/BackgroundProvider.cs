/*
 * Picks one of nine background images by day of year; day 10 gives 10 % 9 = 1, fondo_1.jpg.
 */
using FileSearch.App.BL.Interfaces;
using System;

namespace FileSearch.App.BL
{
    public class BackgroundProvider : IBackgroundProvider
    {
        public string GetBackground()
        {
            var img_num = DateTime.Today.DayOfYear % 9;
            return $"fondo_{img_num}.jpg";
        }
    }
}
