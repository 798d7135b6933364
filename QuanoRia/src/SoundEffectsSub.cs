/*
 * Shows the sub-items of one sound effect category and asks the remote service to play the item
 * the user taps, confirming with a toast. The list comes straight from the category passed in, so
 * no remote fetch is made here.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoundEffectsSub : ContentPage
	{
        List<SoundEffect> soundEffects;
        SoundEffect _category;


        public SoundEffectsSub(SoundEffect category)
		{
			InitializeComponent ();
            this.Title = category.Name;
            _category = category;

            lvSoundEffects.ItemTemplate = new DataTemplate(typeof(SoundEffectSubCell));
            lvSoundEffects.ItemTapped += lvSoundEffects_ItemTapped;

            LoadSoundEffects();
        }

        private void LoadSoundEffects()
        {
            soundEffects = _category.SubItems;
            lvSoundEffects.ItemsSource = soundEffects;

            UserDialogs.Instance.HideLoading();
        }

        #region Selections

        private void lvSoundEffects_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            SoundEffect sfx = (SoundEffect)e.Item;
            // Playback is requested by LoadName, while the toast shows the display Name.
            App.BellaNor.Remote.PlaySoundEffect(sfx.LoadName);
            UserDialogs.Instance.Toast(String.Format(QuanoRia.Resources.AppResources.SoundEffectPlaying, sfx.Name));

            // Reset so the same effect can be tapped and played again.
            lvSoundEffects.SelectedItem = null;
        }

        #endregion
    }
}
