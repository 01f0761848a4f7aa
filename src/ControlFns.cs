/*
 * Extension and helper methods for Windows Forms controls: they swap a host's single docked child
 * and run delegates on a control's UI thread. The Invoke and BeginInvoke variants call the
 * delegate directly when already on that thread, while the X variants always go through the
 * control.
 */
using System;
using SSH.Eula.Util;
using System.Windows.Forms;

namespace TallaNix
{
	public static class ControlFns
	{
		public static void SetContent(this Control host, Control content)
		{
			// для смены контента

			if (host.Controls.Count == 1 && content == host.Controls[0])
				return;

			host.Controls.Clear();

			if (content != null)
			{
				content.Dock = DockStyle.Fill;
				host.Controls.Add(content);
			}
		}

		public static void BeginInvoke(Control pDispatcher, Delegate pAction, params object[] pParams)
		{
			if (pDispatcher.InvokeRequired)
			{
				if (pParams != null)
					pDispatcher.BeginInvoke(pAction, pParams);
				else
					pDispatcher.BeginInvoke(pAction);

				return;
			}


			// On the owning thread the call runs at once and synchronously, despite the method's
			// name.
			if (pParams != null)
				pAction.DynamicInvoke(pParams);
			else
				pAction.DynamicInvoke(new object[0]);
		}

		public static void BeginInvoke<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
		{
			if (dispatcher.InvokeRequired)
				dispatcher.BeginInvoke(action, new object[1] { payload });
			else
				action(payload);
		}

		public static void BeginInvokeX<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
		{
			// Always queued, even from the UI thread, so the action runs only after the current
			// message is handled.
			dispatcher.BeginInvoke(action, new object[1] { payload });
		}

		// ИНВОКE проверяется при кажде обращении

		public static void Invoke(Control pDispatcher, Delegate pAction, params object[] pParams)
		{
			if (pDispatcher.InvokeRequired)
			{
				if (pParams != null)
					pDispatcher.Invoke(pAction, pParams);
				else
					pDispatcher.Invoke(pAction);

				return;
			}


			if (pParams != null)
				pAction.DynamicInvoke(pParams);
			else
				pAction.DynamicInvoke(new object[0]);
		}

		public static void Invoke<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
		{
			if (dispatcher.InvokeRequired)
				dispatcher.Invoke(action, new object[1] { payload });
			else
				action(payload);
		}

		public static void InvokeX<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload)
		{
			dispatcher.Invoke(action, new object[1] { payload });
		}
	}
}
