/*
 * Turns prefetched image bytes into frozen bitmaps and shows them in CurrentImage, moving to the
 * next one every five seconds and wrapping around. Run stops any running cycle and waits for the
 * prefetch task. Its continuation then builds the list, shows the first image and starts the timer
 * only when there is more than one image. The timer is stopped when the control unloads.
 */
namespace Telmeria.Sysatia.Sync.WPF.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Telmeria.Sysatia.Sync.Network;
    using Telmeria.Utility;

    /// <summary>
    /// Shows the slideshow's images one after the other, looping, once their prefetch is done.
    /// </summary>
    public partial class SlideShow : UserControl
    {
        private static readonly TimeSpan SLIDE_DURATION = TimeSpan.FromSeconds(5);

        private readonly DispatcherTimer _timer;
        private List<BitmapImage> _images = new List<BitmapImage>();
        private int _current;

        public SlideShow()
        {
            _timer = new DispatcherTimer { Interval = SLIDE_DURATION };
            _timer.Tick += (sender, e) => ShowNext();
            Unloaded += (sender, e) => _timer.Stop();
            this.InitializeComponent();
        }

        /// <summary>
        /// Starts showing the images when the prefetch task completes; a failed prefetch is logged
        /// and leaves the slideshow empty.
        /// </summary>
        public void Run(Task<IEnumerable<PrefetchedImage>> prefetch)
        {
            _timer.Stop();
            // Run must be called from the UI thread, because the continuation runs on the captured
            // context to set CurrentImage and start the timer.
            prefetch.ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    Log.Main.Error("Slideshow prefetch failed: {0}", t.Exception);
                    return;
                }

                _images = t.Result.Select(Load).ToList();
                // Starting at -1 makes the next call show index 0. With 3 images the index then
                // goes 0, 1, 2, and wraps back to (2+1)%3 = 0.
                _current = -1;
                ShowNext();
                if (_images.Count > 1)
                    _timer.Start();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private static BitmapImage Load(PrefetchedImage image)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad decodes the whole stream during EndInit, so the bitmap no longer needs the
            // stream afterwards.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(image.Data);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        private void ShowNext()
        {
            // An empty list leaves the shown image unchanged and avoids a modulo by zero.
            if (_images.Count == 0)
                return;
            _current = (_current + 1) % _images.Count;
            CurrentImage.Source = _images[_current];
        }
    }
}
