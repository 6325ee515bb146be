using UnityEngine;
using UnityEngine.Events;

namespace Core
{
	/// <summary>
	/// Opens the game's modal dialog (the ModalPanel of the global prefab "Globals/ModalPanel") with
	/// the avatar that speaks it. App.ShowModalPanel and friends go through here.
	/// </summary>
	public class ModalPanelManager
	{
		/// <summary>
		/// Who speaks: the worker, the colonel, or the colonel reporting an error. The value is also
		/// the index in ModalPanel.avatarPositions.
		/// </summary>
		public enum Avatar
		{
			WORKER,
			COLONEL,
			COLONELERROR
		}

		private ModalPanel _panel;

		private ModalPanel getPanel()
		{
			if (_panel == null)
			{
				_panel = Util.InstanceGlobal<ModalPanel>("Globals/ModalPanel", "Global - ModalPanel");
			}
			return _panel;
		}

		/// <summary>
		/// Resets the panel and shows the avatar.
		/// </summary>
		private ModalPanel Prepare(Avatar avatar)
		{
			ModalPanel panel = getPanel();
			if (panel == null)
			{
				return null;
			}
			panel.Reset();
			switch (avatar)
			{
			case Avatar.WORKER: panel.avatar.sprite = panel.worker; break;
			case Avatar.COLONEL: panel.avatar.sprite = panel.host; break;
			case Avatar.COLONELERROR: panel.avatar.sprite = panel.hostError; break;
			}
			if (panel.avatarPositions != null && (int)avatar < panel.avatarPositions.Length)
			{
				panel.avatar.transform.localPosition = panel.avatarPositions[(int)avatar];
			}
			panel.avatar.gameObject.SetActive(true);
			return panel;
		}

		/// <summary>
		/// Message with an "ok" button that only closes it.
		/// </summary>
		public void Show(string title, string text, Avatar avatar, string item)
		{
			Show(title, text, App.T("ok"), avatar, item);
		}

		public void Show(string title, string text, string okButton, Avatar avatar, string item)
		{
			ModalPanel panel = Prepare(avatar);
			if (panel == null) { return; }
			panel.Show(title, text, okButton, item);
		}

		/// <summary>
		/// Message whose button closes it and then runs okEvent.
		/// </summary>
		public void Show(string title, string text, string okButton, UnityAction okEvent, Avatar avatar)
		{
			ModalPanel panel = Prepare(avatar);
			if (panel == null) { return; }
			panel.Show(title, text, okButton, okEvent);
		}

		/// <summary>
		/// Question with ok and cancel buttons.
		/// </summary>
		public void Show(string title, string text, string okButton, UnityAction okEvent, string cancelButton, UnityAction cancelEvent, Avatar avatar, string item, string highlightBtn)
		{
			ModalPanel panel = Prepare(avatar);
			if (panel == null) { return; }
			panel.Show(title, text, okButton, okEvent, cancelButton, cancelEvent, item, highlightBtn);
		}

		public bool isActive()
		{
			return _panel != null && _panel.gameObject.activeInHierarchy;
		}

		/// <summary>
		/// Closes the panel without running any button event.
		/// </summary>
		public void CloseNow()
		{
			if (_panel != null)
			{
				_panel.gameObject.SetActive(false);
			}
		}
	}
}
