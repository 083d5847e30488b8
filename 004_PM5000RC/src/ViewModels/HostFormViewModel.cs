/*
 * Drives a connection's life cycle for the main window and swaps the shown view to match it.
 * Assigning CurrentSettings builds a channel from them. The Channel setter then subscribes the
 * connecting, open, close, error and receive handlers and opens the channel inside RunOperation.
 * When the channel opens, old child views are disposed, and a daily file, a status view and a
 * configuration view are created from it. When it closes, all of these are disposed and a
 * disconnected view is shown. Received text and log lines go to the log, and log lines are also
 * appended to a file when daily saving is on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000ET.Core;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Daily.EventFactory;
using PM5000ET.Core.Interfaces;
using PM5000RC.Properties;
using PM5000RC.ViewModels.Configuration;

namespace PM5000RC.ViewModels
{
    public class HostFormViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only through Channel, whose setter wires this object's handlers onto it; OnClose
        /// sets it back to null.
        /// </summary>
        private IChanel _channel;
        private AbstractConnectionSettings _currentSettings;
        /// <summary>
        /// Daily file read from the open channel; it is created in the OnOpen handler, shared with
        /// the status and configuration views, and disposed and nulled in OnClose.
        /// </summary>
        private DailyFile _daily;
        private bool _isConnected;
        private StatusViewModel _statusVM;
        /// <summary>
        /// Current content view, replaced only through Context, which disposes the previous one.
        /// </summary>
        private BaseViewModel _context;

        public override string DisplayName => Resources.HostFormViewModel_DisplayName_Connections;

        private void _channel_OnOpen(object sender, EventArgs e)
        {
            // One-shot handler: it unsubscribes itself before doing any work, so this setup runs
            // at most once per subscription.
            Channel.OnOpen -= _channel_OnOpen;
          RunOperation(() =>
          {
              CurrentOperation = Resources.HostFormViewModel__channel_OnOpen_Initialising_components___;
              ActionInNotProgress = false;
              Thread.SpinWait(10000);
              // Child views are disposed and removed one at a time, so each is released before the
              // views for this connection are built.
              while (Children.Any())
              {
                  var first = Children.First();
                  first.Dispose();
                  Children.Remove(first);
              }

              Children.Clear();
              IsConnected = true;
              // The daily file must exist before StatusViewModel and ConfigurationViewModel are
              // built, since both receive it; setting Context then disposes whatever view was
              // shown before.
              _daily = PM5000ET.Core.Commands.GetDailyFile(Channel);
              this.StatusVM = new StatusViewModel(this, _daily);
              Context = new ConfigurationViewModel(this, _daily, StatusVM, CurrentSettings);
          }, () =>
          {
              // Disconnect returns a new command on every read, so raising its change makes
              // bindings fetch one whose CanExecute reflects the now-open channel.
              RaisePropertyChanged(() => Disconnect);
          }, () =>
          {
              // Failure path: OnClose tears down the channel and views, and Disconnect then runs
              // only if the channel is still connected.
              this.AddToLogFile("ERROR", Resources.HostFormViewModel__channel_OnOpen_Connection_error_);
              this.OnClose(null, null);
              if (Disconnect.CanExecute(null))
                  Disconnect.Execute(null);
          });


        }

        public ICommand Disconnect
        {
            get
            {
                // A new DelegateCommand is built on every read; it is enabled only when
                // OnCanDisconnect allows it.
                return new DelegateCommand(OnDisconnect, OnCanDisconnect);
            }
        }

        private bool OnCanDisconnect()
        {
            return Channel != null && Channel.Status == ChanelStatus.Connected;
        }

        private void OnDisconnect()
        {
            RunOperation(() =>
            {
                // This only closes the channel; the views are reset by OnClose when the channel
                // raises that event, not here.
                if (Channel == null) return;
                Channel.Close();
            });
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                RaisePropertyChanged(() => IsConnected);
            }
        }


        /// <summary>
        /// Text replies are logged as one string. ByteWithLog replies are cast to a sequence of
        /// strings, and each string is logged; when daily saving is enabled, the strings are also
        /// appended to the daily log file.
        /// </summary>
        private void OnReceiveLog(object sender, DataPack pack)
        {

            if (pack.TypeCommand == ReplyType.Text)
                AddToLogFile("", pack.Reply.ToString());

            if (pack.TypeCommand == ReplyType.ByteWithLog)
            {
                foreach (var s in (IEnumerable<string>)pack.Reply)
                {
                    AddToLogFile("", s);

                }
                if (!Settings.Default.DaylySaveEnabled) return;

                // An empty DailyPath falls back to the application data folder joined with the
                // product name, using a "//" separator.
                string dir = String.IsNullOrEmpty(Settings.Default.DailyPath)
                    ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "//" + System.Windows.Forms.Application.ProductName
                    : Settings.Default.DailyPath;
                // Any exception while creating the folder or appending is caught and ignored, so a
                // write failure does not leave this handler.
                try
                {
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    File.AppendAllLines(dir + "//" + _daily.LogFileName, (IEnumerable<string>)pack.Reply);

                }
                catch
                {

                }

            }

        }


        public StatusViewModel StatusVM
        {
            get { return _statusVM; }
            set
            {
                _statusVM = value;
                RaisePropertyChanged(() => StatusVM);
            }
        }

        public BaseViewModel Context
        {
            get
            {
                return _context;
            }
            set
            {
                // Replacing the context disposes the old one first, so assigning null is how the
                // current view is torn down.
                if (_context != null)
                    _context.Dispose();
                _context = value;
                RaisePropertyChanged(() => Context);
            }
        }

        /// <summary>
        /// Tears down in order: it unsubscribes from the channel, disposes the content view and
        /// daily file, and marks the host as disconnected. It then disposes the channel, status
        /// view and children, nulls the references and shows a fresh disconnected view. The OnOpen
        /// failure path also calls it directly with null arguments.
        /// </summary>
        private void OnClose(object sender, EventArgs args)
        {

            if (Channel != null)
                Channel.OnClose -= OnClose;
            Context = null;
            if (_daily != null)
                _daily.Dispose();
            _daily = null;
            IsConnected = false;

            if (Channel != null)
                Channel.Dispose();
            if (StatusVM != null)
                StatusVM.Dispose();
            while (Children.Any())
            {
                var first = Children.First();
                first.Dispose();
                Children.Remove(first);
            }

            Children.Clear();
            StatusVM = null;
            Channel = null;

            Context = null;
            Context = new DisconnectedViewModel(this);
            AddToLogFile("", Resources.HostFormViewModel_OnClose_Disconnected);
        }

        /// <summary>
        /// No parent is passed. With auto-connection on and the settings view's Connect enabled,
        /// that command runs and the disconnected view is not assigned here; otherwise the
        /// disconnected view becomes the context.
        /// </summary>
        public HostFormViewModel() : base(null)
        {

            var dvm = new DisconnectedViewModel(this);
            var csvm = dvm.Context as ConnectionSettingsViewModel;
            if (Settings.Default.AutoConnection && csvm != null && csvm.Connect.CanExecute(null))
            {
                csvm.Connect.Execute(null);
            }
            else
                Context = dvm;
        }

        public override void Dispose()
        {
            // Settings are saved first; the channel is then closed only if it is currently
            // connected.
            Settings.Default.Save();
            if (Disconnect.CanExecute(null))
                Disconnect.Execute(null);
            base.Dispose();
        }

        public ICommand CloseWindow
        {
            get { return new DelegateCommand(OnCloseWindow, OnCanCloseWindow); }
        }

        public IChanel Channel
        {
            get
            {
                return _channel;
            }
            set
            {
                // Each non-null channel gets all five handlers and an immediate Open inside
                // RunOperation, and the channel is disposed if opening fails. Assigning null only
                // clears the field and raises the change.
                _channel = value;
                if (_channel != null)
                {
                    _channel.OnReceived += OnReceiveLog;
                    _channel.OnOpen += _channel_OnOpen;
                    _channel.OnConnecting += ChannelOnOnConnecting;
                    _channel.OnClose += OnClose;
                    _channel.OnError += ChannelOnOnError;
                    this.RunOperation(() => { _channel.Open(); },
                        null, () => { _channel.Dispose(); });

                }
                RaisePropertyChanged(() => Channel);
            }
        }

        private void ChannelOnOnError(object sender, Exception exception)
        {
            // Unsubscribes itself like the other one-shot handlers, then shows a disconnected
            // view, which disposes the current context.
            _channel.OnError -= ChannelOnOnError;
            Context = new DisconnectedViewModel(this);
        }

        private void ChannelOnOnConnecting(object sender, EventArgs eventArgs)
        {
            _channel.OnConnecting -= ChannelOnOnConnecting;
            // Marks an action as in progress and shows a connecting message built from the
            // settings' string form.
            ActionInNotProgress = false;
            CurrentOperation =
                 String.Format(Resources.HostFormViewModel_ChannelOnOnConnecting_Connecting_to__0_, CurrentSettings);
        }

        public AbstractConnectionSettings CurrentSettings
        {
            get
            {
                return _currentSettings;
            }
            set
            {
                _currentSettings = value;
                // Each non-null settings object yields a new channel, and assigning that channel
                // starts opening it at once.
                if (_currentSettings != null)
                    Channel = _currentSettings.GetChannel();
                RaisePropertyChanged(() => CurrentSettings);
            }
        }

        private bool OnCanCloseWindow()
        {
            // Closing the window is always allowed.
            return true;
        }

        private void OnCloseWindow()
        {
            Application.Current.MainWindow.Close();

        }
    }
}
