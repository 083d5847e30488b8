/*
 * Reads and writes one Commands model: Read and Apply wrap ReadAll and WriteAll in the base
 * RunOperation, and each first sets CurrentOperation to a resource text. Read is enabled only
 * while the model's channel is Connected.
 */
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000ET.Core;
using PM5000ET.Core.Interfaces;
using PM5000RC.Properties;

namespace PM5000RC.ViewModels
{
	public class SettingPageDetailsViewModel : BaseViewModel
	{
		private Commands _model;
		private StatusViewModel _status;

		public SettingPageDetailsViewModel(BaseViewModel parent, Commands model, StatusViewModel status = null)
			: base(parent)
		{
			Model = model;
			_status = status;
		}

		public ICommand Read
		{
			// Each get builds a new DelegateCommand, so every read of this property returns a
			// separate instance.
			get { return new DelegateCommand(OnRefresh, OnCanRefresh); }
		}


		private bool OnCanRefresh()
		{
			return Model != null && Model.Channel.Status == ChanelStatus.Connected;
		}

		private void OnRefresh()
		{
			RunOperation(() =>
			    {
				    CurrentOperation = Resources.SettingPageDetailsViewModel_OnRefresh_Reading_parameters___;
				    Model.ReadAll();
			    }, null,null);
		}

		public ICommand Apply
		{
			get { return new DelegateCommand(OnApply, OnCanApply); }
		}

		public Commands Model
		{
			get { return _model; }
			set
			{
				_model = value;
				RaisePropertyChanged(() => Model);
			}
		}

		private bool OnCanApply()
		{
			// A null status skips the mode check; otherwise Apply stays disabled in Calibration,
			// DetectorTest, FalseTest and DetectorsRewrite, even when there are pending changes.
			return Model != null && Model.HasChanges() &&
			       (_status == null ||
			        (_status.Mode != BMode.Calibration && _status.Mode != BMode.DetectorTest &&
			         _status.Mode != BMode.FalseTest && _status.Mode != BMode.DetectorsRewrite));
		}

		private void OnApply()
		{
			RunOperation(() =>
			    {
				    CurrentOperation = Resources.SettingPageDetailsViewModel_OnApply_Writing_parameters___;
				    Model.WriteAll();
			    },null,null);
		}
	}
}
