/*
 * Wraps a WCF ClientBase proxy in a view model that connects and disconnects on background
 * workers. When the parent is a client view model with the same type arguments, the connection
 * settings, the driver, the connection state and the callbacks are read from that parent, so
 * nested screens share one live proxy. Connect builds a fresh proxy from the creator delegate,
 * sets the endpoint and user-name credentials, and opens it. On success Post logs, runs
 * AfterConnect and only then marks the client connected. Disconnect closes the proxy, clears the
 * shared children and runs AfterDisconnect.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Input;
using LightMVVM.Helpers;

namespace LightMVVM.ViewModels
{
	public class AClientViewModel<T, I> : BaseViewModel where T : ClientBase<I> where I : class
	{
		/// <summary>
		/// Factory for a new proxy; OnConnect calls it again on every connect, because a closed or
		/// aborted ClientBase cannot be reopened.
		/// </summary>
		public delegate T Creator();

		#region Constructor
		protected AClientViewModel(BaseViewModel parent, Creator drvcreator)
            : base(parent)
		{
            // A nested client keeps a null creator and no proxy of its own, since its Driver and
            // settings are read from the parent.
            if (parent is AClientViewModel<T, I>) return;
            DrvCreator = drvcreator;
            if (DrvCreator != null)
                Driver = DrvCreator();
		}
		#endregion
		#region Commands
		/// <summary>
		/// Each read returns a new DelegateCommand; its CanExecute is re-queried after every
		/// property change through the BaseViewModel override.
		/// </summary>
		public ICommand Connect
		{
			get { return new DelegateCommand(OnConnect,OnCanConnect); }
		}
		public ICommand Disconnect
		{
			get { return new DelegateCommand(OnDisconnect, OnCanDisconnect); }
		}
		#endregion
		#region Virtual
		protected virtual bool OnCanConnect()
		{
			// For a nested client, both IsConnected and Driver come from the parent.
			return !IsConnected && Driver !=null;
		}
		protected virtual void OnConnect()
		{
               
			RunOperation(() =>
			{
				AddToLogFile("ACTION",string.Format("Connecting to {0}...",Host));
				CurrentOperation = string.Format("Connecting to {0}", Host);
                // Any earlier proxy is aborted and replaced, so Open always runs on a fresh
                // channel, even after a failed or closed attempt.
                if (DrvCreator != null)
                {
                    if (Driver != null)
                        Driver.Abort();
                    Driver = DrvCreator();
                }
                // The URI is built from Host: a Host of "srv:8080" gives an http URI with
                // authority srv:8080. The DNS identity is fixed. The address and credentials are
                // set before Open, because a ClientBase cannot be reconfigured once it is open.
                Driver.Endpoint.Address = new EndpointAddress(new Uri(String.Format("http://{0}/PM9000DatabaseService/Login", Host)),
                                                    EndpointIdentity.CreateDnsIdentity("calibrator"));


                Driver.ClientCredentials.UserName.UserName = UserName;
			    Driver.ClientCredentials.UserName.Password = Password;
                // Open runs on the worker thread. If it throws, RunOperation logs the error and
                // skips Post, so IsConnected stays false.
                Driver.Open();
		    },Post,null);
		}

		protected virtual bool OnCanDisconnect()
		{
            // Also requires that no operation is running, so a disconnect cannot overlap a pending
            // connect.
            return Driver != null && IsConnected && ActionInNotProgress;
		}


		protected  virtual void OnDisconnect()
		{
			RunOperation(()=>
			                 {
			                     CurrentOperation = "Disconnecting";
			                     Driver.Close();

                                 // Set on the worker thread only after Close returns. If Close
                                 // throws, the client stays marked connected and the completion
                                 // callback is skipped.
                                 IsConnected = false;
			                 },() =>
                                    {
			                            AddToLogFile("ACTION","Disconnected.");
			                            // Children is the root's shared collection, so every open
			                            // screen is dropped on disconnect.
			                            Children.Clear();
			                            if (AfterDisconnect != null) AfterDisconnect();
									
			                        },null);
		}
		#endregion
		#region Properties
		
		public bool IsConnected
		{
            get
            {
                // Delegation is recursive: a chain of same-typed clients resolves to the topmost
                // one, which holds the field.
                if (Parent is AClientViewModel<T, I>) return ((AClientViewModel<T, I>)Parent).IsConnected;
                return _isConnected;
            }
            // Like the other shared settings, a nested screen sets its parent's state.
            private set
            {
                if (Parent is AClientViewModel<T, I>) ((AClientViewModel<T, I>)Parent).IsConnected = value;
                else _isConnected = value;
                RaisePropertyChanged(() => IsConnected);
            }
		}

        private string _userName;

		public string UserName
		{
			get
            {
                if (Parent is AClientViewModel<T, I>) return ((AClientViewModel<T, I>)Parent).UserName;
                return _userName;
            }
			set
			{
                if (Parent is AClientViewModel<T, I>) ((AClientViewModel<T, I>)Parent).UserName = value;
                else _userName = value;
				RaisePropertyChanged(() => UserName);
			}
		}

        private string _password;
		public string Password
		{
			get
            {
                if (Parent is AClientViewModel<T, I>) return ((AClientViewModel<T, I>)Parent).Password;
                return _password;
            }
			set
			{
                if (Parent is AClientViewModel<T, I>) ((AClientViewModel<T, I>)Parent).Password = value;
                else _password = value;
				RaisePropertyChanged(()=> Password);
			}
		}

		private string _host;
		public string Host
		{
			get
            {
                if (Parent is AClientViewModel<T, I>) return ((AClientViewModel<T, I>)Parent).Host;
                return _host;
            }
			set
			{
				if (Parent is AClientViewModel<T, I>) ((AClientViewModel<T, I>)Parent).Host = value;
                else _host = value;
				RaisePropertyChanged(() => Host);
			}
		}

        private T _driver;
        public T Driver
        {
            get
            {
                // Nested clients read the parent's proxy, while the setter writes only this
                // instance's field.
                if (Parent is AClientViewModel<T, I>) return ((AClientViewModel<T, I>)Parent).Driver;
                return _driver;
            }
            protected set
            {
                _driver = value;
                
                RaisePropertyChanged(() => Driver);
            }
        }
        private Action _afterConnect;
        public Action AfterConnect
        {
            get
            {
                if (Parent is AClientViewModel<T, I>) return ((AClientViewModel<T, I>)Parent).AfterConnect;
                return _afterConnect;
            }
            set
            {
                _afterConnect = value;
                RaisePropertyChanged(() => AfterConnect);
            }
        }

        private Action _afterDisconnect;
        public Action AfterDisconnect
        {
            get
            {
                if (Parent is AClientViewModel<T, I>) return ((AClientViewModel<T, I>)Parent).AfterDisconnect;
                return _afterDisconnect;
            }
            set
            {
                _afterDisconnect = value;
                RaisePropertyChanged(() => AfterDisconnect);
            }
        }

        /// <summary>
        /// Read only on the topmost client; nested clients forward to their parent instead.
        /// </summary>
        protected bool _isConnected;

        private Creator _drvCreator;

        protected Creator DrvCreator
        {
            get { return _drvCreator; }
            set 
            { 
                _drvCreator = value;
                // Assigning a non-null creator immediately builds a proxy through it, which also
                // raises Driver.
                if (_drvCreator != null)
                    Driver = DrvCreator();
                RaisePropertyChanged(() => DrvCreator);
            }
        }
        #endregion
        #region PrivateMethods
        /// <summary>
        /// Completion callback for a successful connect. AfterConnect runs before IsConnected
        /// becomes true, so it still sees the client as disconnected. Setting IsConnected then
        /// disables Connect and enables Disconnect.
        /// </summary>
        private void Post()
	    {
            AddToLogFile("ACTION", string.Format("Connected to {0}", Host));
	        if (AfterConnect != null) AfterConnect();
            IsConnected = true;
	    }            
        #endregion
	}
}
