/*
 * Loads the guide images for the selected culture, sorts them by path and marks the first one as
 * shown. The Previous and Next commands move the single IsShow flag. They then replace the
 * collection and raise change notifications, so the bindings re-read it, and recompute which
 * navigation buttons are enabled. IsChecked is the inverse of the persisted IsGuideShowNextTime
 * setting and is saved on every write.
 */
using PelreLin.EvlaRia.Hub.Assets;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using WPF.Extension.Library.Presentation;

namespace PelreLin.EvlaRia.Hub.View.Guide
{
    public class GuideViewModel : ViewModelBase
    {
        /// <summary>
        /// The folder path is the app base directory, this folder, then the culture's three-letter
        /// Windows language name.
        /// </summary>
        private readonly string instructionFolderName = "Instruction";

        public GuideViewModel()
        {
            this.LoadImages();
            this.UpdateButtonStatus();
        }

        public ObservableCollection<ImageItem> GuideImageList { get; private set; }

        public bool IsChecked
        {
            get
            {
                return !Properties.Settings.Default.IsGuideShowNextTime;
            }

            set
            {
                Properties.Settings.Default.IsGuideShowNextTime = !value;
                Properties.Settings.Default.Save();
            }
        }

        public string CheckBoxContent => Resource.GuideViewCheckboxContent;

        public bool IsNextButtonEnabled { get; set; }

        public bool IsPreviousButtonEnabled { get; set; }

        /// <summary>
        /// A new command object is created on every read of this property.
        /// </summary>
        public RelayCommand PreviousImage => new RelayCommand(
            (o) =>
            {
                var currentIndex = this.GetCurrentImageIndex();
                var showImageIndex = currentIndex - 1;
                this.ShowImage(currentIndex, showImageIndex);
            }
            );

        public RelayCommand NextImage => new RelayCommand(
            (o) =>
            {
                var currentIndex = this.GetCurrentImageIndex();
                var showImageIndex = currentIndex + 1;
                this.ShowImage(currentIndex, showImageIndex);
            });

        private void UpdateButtonStatus()
        {
            var index = this.GetCurrentImageIndex();
            // Example: with 3 images and index 2, Next is disabled and Previous is enabled. With
            // an empty list the index is -1, so both are disabled.
            this.IsNextButtonEnabled = index < this.GuideImageList.Count - 1;
            this.IsPreviousButtonEnabled = index > 0;
            this.OnPropertyChanged(nameof(this.IsNextButtonEnabled));
            this.OnPropertyChanged(nameof(this.IsPreviousButtonEnabled));
        }

        private int GetCurrentImageIndex()
        {
            // IndexOf(null) returns -1 when no item is shown, including when the list is empty.
            var item = this.GuideImageList.FirstOrDefault(i => i.IsShow);
            return this.GuideImageList.IndexOf(item);
        }

        private void LoadImages()
        {
            this.GuideImageList = new ObservableCollection<ImageItem>();
            var instructionCultureFolderName = Settings.SelectedCulture.ThreeLetterWindowsLanguageName;
            // Every file in the folder is taken, not only images. A missing folder makes GetFiles
            // throw, and ImageGuideWindow catches that.
            var sourceFiles = Directory.GetFiles(Path.Combine(InstallPathHelper.GetAppBaseDirectory(), instructionFolderName, instructionCultureFolderName));

            // order by filename so the images are sorted in the viewer
            // the first part of the filename coresponds to the image order
            var orderedFiles = sourceFiles.OrderBy(fileName => fileName);
            foreach (var image in orderedFiles)
            {
                this.GuideImageList.Add(new ImageItem
                {
                    Source = image,
                });
            }

            var firstImg = this.GuideImageList.FirstOrDefault();
            if (firstImg != null)
            {
                firstImg.IsShow = true;
            }
        }

        private void ShowImage(int currentIndex, int showImageIndex)
        {
            if (showImageIndex < 0 || showImageIndex >= this.GuideImageList.Count)
            {
                return;
            }

            // currentIndex is valid here, because the bounds check has already returned for an
            // empty list, and otherwise one item is shown.
            this.GuideImageList[currentIndex].IsShow = false;

            this.GuideImageList[showImageIndex].IsShow = true;

            // ImageItem raises no change notifications, so replacing the collection and raising
            // PropertyChanged is what makes the view pick up the new IsShow values.
            this.GuideImageList = new ObservableCollection<ImageItem>(this.GuideImageList);
            this.OnPropertyChanged(nameof(this.GuideImageList));

            this.UpdateButtonStatus();
        }
    }
}
