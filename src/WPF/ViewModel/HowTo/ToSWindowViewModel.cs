/*
 * Binds a text window to a delegate: the view model makes itself the window's DataContext, shows a
 * loading text, then runs the delegate once on a new thread and replaces Message with its result
 * or with an error text. Close just closes the window.
 */
using System;
using System.Windows.Input;
using Telmeria.Sysatia.Sync.ViewModel;
using Telmeria.Utility;

namespace Telmeria.Sysatia.Sync.WPF.ViewModel.Howto
{
    internal class TosWindowViewModel : AViewModel
    {
        /// <summary>
        /// Supplies the text to show; it is called once, on the worker thread.
        /// </summary>
        public delegate string AsyncAction();

        private ToSWindow Window;
        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        public ICommand Close { get; set; }

        public TosWindowViewModel(ToSWindow w, AsyncAction a)
        {
            Window = w;
            Window.DataContext = this;
            Close = new RelayCommand<object>(o => Window.Close());
            Message = Translations.LOADING;
            Title = Translations.EULA_WINDOW_TITLE;
            // The thread starts in the constructor, before the caller shows the window, so loading
            // overlaps with opening it.
            var t = new System.Threading.Thread(() =>
            {
                // Message is assigned from the worker thread. An exception thrown by the delegate
                // is logged and its message shown in place of the text.
                try
                {
                    Message = a();
                }
                catch (Exception e)
                {
                    Log.Main.Error("Can't fetch the agreements : " + e);
                    Message = string.Format(Translations.CONNECTION_ERROR_MSG, e.Message);
                }
            });
            t.Start();
        }
    }
}
