/*
 * Base for a tree of view models in which each child forwards shared state to the root: the
 * children list, the log, the busy flag and the current status. Background work goes through
 * RunOperation, which runs on the root and sets the root's busy flag around each operation.
 * Commands are kept in plain lists and can also be copied into the parent's list. Every property
 * change makes WPF re-query command availability. A static loader scans tool assemblies for types
 * marked with ModuleAttribute and merges their template dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;
using LightMVVM.Helpers;

namespace LightMVVM.ViewModels
{
	public abstract class BaseViewModel: NotificationObject, IDisposable
	{

        /// <summary>
        /// A relative path, so it resolves against the process's current directory; GetTools
        /// searches it and all its subfolders.
        /// </summary>
        public static string TOOLS_PATH = "Tools";

        /// <summary>
        /// Both static fields stay null until GetTools has run once.
        /// </summary>
        public static ResourceDictionary TOOL_TEMPLATES;
        
      	/// <summary>
      	/// Each GetTools call assigns a new collection rather than updating the old one, so
      	/// bindings to the earlier instance never see new types.
      	/// </summary>
      	public static ObservableCollection<Type> REESTR;

        #region Methods
		public static void GetTools()
        {
            // Templates build up in a local and are published only once the whole loop has
            // finished.
            var templates = new ResourceDictionary();

            // Throws if the folder is missing, and in that case neither static field is changed.
            string[] files = Directory.GetFiles(BaseViewModel.TOOLS_PATH, "*.dll",
                                                     SearchOption.AllDirectories);

            var types = new List<Type>();

            foreach (var item in files)
            {
                var fInfo = new FileInfo(item);

                var asm = Assembly.LoadFile(fInfo.FullName);
                // With inherit set to true, subclasses of a marked type are collected too.
                // GetTypes throws if a type cannot be loaded, which stops the whole scan.
                types.AddRange(from x in asm.GetTypes()
                               where x.GetCustomAttributes(typeof(ModuleAttribute), true).Any()
                               select x);

                
                templates.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(string.Format("pack://application:,,,/{0};component/{1}", asm.GetName().Name,"Resources/Templates.xaml")) });
                                                                                                 
            }
            REESTR = new ObservableCollection<Type>(types);

            TOOL_TEMPLATES = templates;

        }
        #endregion
        #region Constructor
		protected BaseViewModel(BaseViewModel parent = null)
		{
			Parent = parent;

			// Each instance creates its own log collection, but LogFile returns the root's, so a
			// child's collection is never shown.
			_logFile = new ObservableCollection<string>();

			//Sincronyzing with UI
			BindingOperations.EnableCollectionSynchronization(_logFile, this);
			// Registers this instance as the lock WPF takes when it reads these collections, which
			// is the same lock AddToLogFile takes on the root.
			BindingOperations.EnableCollectionSynchronization(_children, this);

            bw = new BackgroundWorker();
            if (Parent == null)
            {
                bw.DoWork += (sender, args) =>
                                 {
                                     _logFile = new ObservableCollection<string>();
                                     
                                     while (true)
                                     {
                                         while (_log.Count != 0)
                                         {
                                             lock (_log)
                                                 
                                                 _logFile.Add(this._log.Dequeue());
                                         }
                                         
                                         _are.WaitOne();
                                     }
                                 };
            }


		}
		#endregion
        #region Overrided
        protected override void RaisePropertyChanged<T>(Expression<Func<T>> action)
        {
            base.RaisePropertyChanged(action);
            // Asks WPF to re-evaluate CanExecute on bound commands, so predicates such as
            // OnCanConnect refresh as soon as any state changes.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
        #region Protected

        /// <summary>
        /// Добавляет команду в ObservableCollection команд. 
        /// При свойстве toparent true добавляет команду в команды Parent.
        /// </summary>
        /// <param name="name">Имя команды.</param>
        /// <param name="command">Команда.</param>
        /// <param name="icon">Иконка.</param>
        /// <param name="toparent">Резделяется ли эта команда с Parent.</param>
        protected void AddCommand(string name, ICommand command, Object icon, bool toparent = false)
        {
            var cmd = new CommandWrapper()
            {
                Command = command,
                NameCommand = name,
                Icon = icon
            };
            Commands.Add(cmd);
            // The same wrapper object goes into both lists, so RemoveCommand can later find it in
            // the parent by reference.
            if (toparent && Parent != null) Parent.Commands.Add(cmd);
            // Commands is a plain List with no change notification, so the property is re-raised
            // to make bindings re-read it.
            RaisePropertyChanged(() => Commands);
        }

        /// <summary>
        /// Добавляет команду в ObservableCollection команд. 
        /// При свойстве toparent true добавляет команду в команды Parent.
        /// </summary>
        /// <param name="command">Добавляемая команда.</param>
        /// <param name="toparent">Резделяется ли эта команда с Parent.</param>
        protected void AddCommand(CommandWrapper command, bool toparent = false)
        {
            Commands.Add(command);
            if (toparent && Parent != null) Parent.Commands.Add(command);
        
            RaisePropertyChanged(() => Commands);
        }
        protected void RemoveCommand(CommandWrapper command)
        {
            // Removal walks the whole ancestor chain. Where the wrapper was never shared,
            // List.Remove simply returns false.
            if (Parent != null) 
                Parent.RemoveCommand(command);
            Commands.Remove(command);
            
        }



		/// <summary>
		/// Добавляет сообщение в файл лога
		/// </summary>
		/// <param name="action">Тип сообщения (например ERROR или ACTION)</param>
		/// <param name="message">Текст лога</param>
		protected void AddToLogFile(string action, string message)
		{
			// Children never write to a log of their own; the message climbs to the root.
			if (Parent != null)
			{
                Parent.AddToLogFile(action,message);
			}
            else
            {
                // Example line: "[14:05:09] ERROR: Timeout". The lock is the one the log is
                // synchronized with, as RunOperation workers write it too.
                string message1 = string.Format("[{0}] {1}: {2}", DateTime.Now.ToString("HH:mm:ss"), action, message);
                lock (this)
                    _logFile.Add(message1);

            }
		}

        protected void RunOperation(Action operation, Action postoperation = null, Action erroroperation = null)
        {
            // Operations always run on the root, so the root's ActionInNotProgress is the single
            // busy flag for the whole tree. A call made while another operation is running starts
            // a second worker.
            if (Parent != null) Parent.RunOperation(operation,postoperation, erroroperation);
            else
            {
                // Each call gets a new worker; this local hides the bw field.
                var bw = new BackgroundWorker();
                bw.DoWork += (sender, args) =>
                                 {
                                     // Cleared on the worker thread, and reset in the completion
                                     // handler whether the operation failed or succeeded.
                                     ActionInNotProgress = false;
                                     if (operation != null) operation();
                                 };
                bw.RunWorkerCompleted += (sender, args) =>
                                             {
                                                 ActionInNotProgress = true;
                                                 if (args.Error != null)
                                                 {

                                                     // args.Error holds the exception thrown by
                                                     // operation. If it wraps another exception, e.g. one
                                                     // whose InnerException message is "Timeout", only
                                                     // "Timeout" is logged.
                                                     AddToLogFile("ERROR", (args.Error.InnerException != null)
                                                                               ? args.Error.InnerException.Message
                                                                               : args.Error.Message);
                                                     
                                                     if (erroroperation != null)
                                                         erroroperation();
                                                 }
                                                 else
                                                 {
                                                     AddToLogFile("ACTION", "Successful.");
                                                     // postoperation runs only on success.
                                                     // BackgroundWorker raises this handler on the
                                                     // synchronization context of the thread that called
                                                     // RunWorkerAsync, which is usually the UI thread.
                                                     if (postoperation != null) postoperation();
                                                 }

                                             };
                bw.RunWorkerAsync();
            }
        }
        #endregion
        #region Commands
		/// <summary>
		/// Returns a new command on each read; closing removes this view model from the root's
		/// shared Children.
		/// </summary>
		public virtual ICommand CloseItem { get { return new DelegateCommand(OnCloseItem,OnCanCloseItem); } }
		#endregion
		#region Private
		private bool OnCanCloseItem()
		{
			return true;
		}
		private void OnCloseItem()
		{
			// Remove returns false if the item is absent, so a second close has no further effect.
			Children.Remove(this);
		}
		#endregion
		#region Properties
        private BaseViewModel _parent;
        private ObservableCollection<BaseViewModel> _children = new ObservableCollection<BaseViewModel>();
        private ObservableCollection<string> _logFile;
        private Queue<string> _log = new Queue<string>();
        private string _currentOperation;
        private AutoResetEvent _are = new AutoResetEvent(false);
        private string _icon;
        private BackgroundWorker bw;
        protected Window wnd;
        private bool _actionInNotProgress = true;


        [XmlIgnore]
		public bool IsAdmin
		{
			// True when every child is Active, and also when there are no children, since All
			// returns true for an empty sequence.
			get { return Children.All(x => x.Active); }
			// The assigned value is discarded; the setter only raises the notification so bindings
			// re-read the computed getter.
			set { RaisePropertyChanged(() => IsAdmin); }
		}
		[XmlIgnore]
		public virtual string DisplayName { get; set; }
        private bool _active;

		[XmlIgnore]
		public bool Active
		{
			get { return _active; }
			set
			{
				_active = value;
				RaisePropertyChanged(()=>Active);
			}
		}
		[XmlIgnore]
		public virtual bool Enabled { get; set; }
		[XmlIgnore]
		public List<CommandWrapper> Commands { get { return _commands; } }
		[XmlIgnore]
		public ObservableCollection<BaseViewModel> Children
		{
			get
			{
				// Every node returns the root's collection, so a child added anywhere is listed at
				// the root.
				if (Parent == null) return _children;
				return Parent.Children;
			}
			set
			{
				if(Parent!=null) Parent.Children = value;
				else _children = value;
				RaisePropertyChanged(()=>Children);
			}
		}
		[XmlIgnore]
		public ObservableCollection<string> LogFile
		{
            get
            {
                if (Parent != null) return Parent.LogFile;  
                else return _logFile;
            }
		}
		[XmlIgnore]
		public bool ActionInNotProgress
		{
			get
			{
				// True means idle; RunOperation and the CurrentOperation setter both change it on
				// the root.
				if (Parent != null) return Parent.ActionInNotProgress;
				return _actionInNotProgress;
			}
			set
			{
				if(Parent!=null) Parent.ActionInNotProgress = value;
				else _actionInNotProgress = value;
				RaisePropertyChanged(() => ActionInNotProgress);
			}
		}
		[XmlIgnore]
		public string CurrentOperation
		{
			get
			{
                if (Parent != null) return Parent.CurrentOperation;
                return _currentOperation;
			}
			set
			{
			    if (Parent != null) Parent.CurrentOperation = value;
                else _currentOperation = value;
                // Setting a status also marks the tree busy; RunOperation's completion handler is
                // what sets it back to idle.
                ActionInNotProgress = false;
                RaisePropertyChanged(() => CurrentOperation);
			}
		}
        [XmlIgnore]
        public BaseViewModel Parent
        {
            get { return _parent; }
            set
            {
                // Changing Parent after construction changes where all forwarded state is read
                // from and written to.
                _parent = value;
                RaisePropertyChanged(() => Parent);
            }
        }

        [XmlIgnore]
        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                RaisePropertyChanged(() => Icon);
            }
        }

        private readonly List<CommandWrapper> _commands = new List<CommandWrapper>();

		#endregion

        public virtual void Abort()
        {
        }
        public virtual void Dispose()
        {
            // A while loop is used instead of foreach because RemoveCommand changes Commands as it
            // runs. Each pass also removes the wrapper from every ancestor.
            while (Commands.Any())
                RemoveCommand(Commands.First());
            this.bw.Dispose();
            GC.SuppressFinalize(this);
        }

        ~BaseViewModel()
        {
            this.Dispose();
        }

        public virtual void TurnBack()
        {
            
        }
    }
}
