/*
 * Lists sound effect categories fetched from the remote service and opens a sub-page for the
 * category the user taps. The list is filled asynchronously after construction, and the close
 * button pops the page from the modal stack, so the page is meant to be presented modally.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SoundEffects : ContentPage
	{
        List<SoundEffect> soundEffects;

        public SoundEffects ()
		{
			InitializeComponent ();
            this.Title = QuanoRia.Resources.AppResources.SoundEffects;

            this.ToolbarItems.Add(new ToolbarItem(QuanoRia.Resources.AppResources.Close, Images.NavbarClose, () =>
            {
                Navigation.PopModalAsync();
            }));

            lvCategories.ItemTemplate = new DataTemplate(typeof(SoundEffectCell));
            lvCategories.ItemTapped += LvCategories_ItemTapped;

            // Not awaited, so the list stays empty until the remote call returns.
            LoadCategories();
		}

        private async void LoadCategories()
        {
            UserDialogs.Instance.ShowLoading(QuanoRia.Resources.AppResources.Loading);

            soundEffects = await App.BellaNor.Remote.GetSoundEffects();
            lvCategories.ItemsSource = soundEffects;

            UserDialogs.Instance.HideLoading();
        }

        #region Selections

        private async void LvCategories_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            SoundEffect sfx = (SoundEffect)e.Item;
            await this.Navigation.PushAsync(new SoundEffectsSub(sfx));

            // Clearing the selection after navigation removes the row highlight so the same
            // category can be tapped again.
            lvCategories.SelectedItem = null;
        }

        #endregion
    }
}
