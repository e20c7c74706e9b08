using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telmeria.Sysatia.Sync.WPF
{
    /// <summary>
    /// A tray icon that cycles through animation frames while started, and otherwise shows the
    /// last temporary icon it was given.
    /// </summary>
    public class AnimatedNotifyIcon : IDisposable
    {
        private readonly Icon[] _frames;
        private readonly System.Timers.Timer _timer;
        private readonly object _lock = new object();
        private int _currentFrame;
        private bool _running;
        private Icon _temporaryIcon;

        /// <summary>
        /// The tray icon itself; it is visible from construction until Dispose.
        /// </summary>
        public NotifyIcon Icon { get; private set; }

        /// <summary>
        /// The icon shown while the animation is stopped. Set while running, it is kept and shown
        /// when Stop is called.
        /// </summary>
        public Icon TemporaryIcon
        {
            get { return _temporaryIcon; }
            set
            {
                lock (_lock)
                {
                    _temporaryIcon = value;
                    if (!_running && value != null)
                        Icon.Icon = value;
                }
            }
        }

        public AnimatedNotifyIcon(Icon[] frames, string text, string balloonTipTitle, string balloonTipText, float frameInterval)
        {
            _frames = frames;
            Icon = new NotifyIcon
            {
                Icon = frames[0],
                Text = text,
                BalloonTipTitle = balloonTipTitle,
                BalloonTipText = balloonTipText,
                Visible = true,
            };
            _timer = new System.Timers.Timer(frameInterval) { AutoReset = true };
            _timer.Elapsed += Timer_Elapsed;
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (_lock)
            {
                if (!_running)
                    return;
                _currentFrame = (_currentFrame + 1) % _frames.Length;
                Icon.Icon = _frames[_currentFrame];
            }
        }

        /// <summary>
        /// Starts the animation from its first frame; does nothing when it already runs.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_running)
                    return;
                _running = true;
                _currentFrame = 0;
                Icon.Icon = _frames[0];
                _timer.Start();
            }
        }

        /// <summary>
        /// Stops the animation and shows the temporary icon, if any.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _timer.Stop();
                _running = false;
                if (_temporaryIcon != null)
                    Icon.Icon = _temporaryIcon;
            }
        }

        public void Dispose()
        {
            Stop();
            _timer.Dispose();
            Icon.Visible = false;
            Icon.Dispose();
        }
    }
}
