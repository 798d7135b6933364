/*
 * Stores an image's bytes and a refresh callback on a black page without a navigation bar; the
 * constructor does nothing else.
 */
using System;
using Xamarin.Forms;

namespace QuanoRia
{
    public class CropView : ContentPage
    {
        public byte[] Image;
        public Action RefreshAction;

        public CropView(byte[] imageAsByte, Action refreshAction)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.Black;
            Image = imageAsByte;
            RefreshAction = refreshAction;
        }
    }
}
