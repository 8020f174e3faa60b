/*
 * Connects a player's device to a game server through a KeypadProtocol and passes the protocol's
 * events on to abstract hooks that each platform supplies for messages, the spinner, settings and
 * screens. Connect creates and wires the protocol on first use and reuses it afterwards. The
 * _connecting flag blocks overlapping attempts. It is set just before the protocol call and
 * cleared by registration, by any server rejection, by the error handler and by the failure paths.
 * A per-device uid is kept in settings and sent on every connect.
 */
using System;
using System.Threading.Tasks;
using CYTEVIO.DataTypes;

namespace CYTEVIO.Client.Shared
{
	public abstract class BuzzerGame
	{
		/// <summary>
		/// True from the moment a connect call is issued until it registers, is rejected or fails;
		/// while it is true, Connect only shows MsgStillConnecting.
		/// </summary>
		private bool _connecting = false;

		public string Playername;
		public KeypadProtocol Protocol;

		public enum MessageType
		{
			MsgNickInUse,
			MsgInvalidPin,
			MsgNoMoreSlots,
			MsgTooManyAttempts,
			MsgOldServer,
			MsgConnectingTo,
			MsgStillConnecting,
			MsgFailedToConnect,
		}

		protected abstract void OnTicketInUse(string name, int device);

		protected abstract void OnInvalidTicket();

		protected abstract void OnGetTicket(bool getTicket, string[] groups);

		protected abstract string GetSettingsValue(string key, string defaultValue);

		protected abstract void SetSettingsValue(string key, string newValue);

		protected abstract void ShowConnectionSpinner();

		protected abstract void CancelConnectionSpinner();

		public abstract void ShowMessage(string message);
		public abstract void ShowLocalizedMessage(MessageType msgType, params object[] args);
		
		protected abstract void StartGameScreen();

		/// <summary>
		/// Does nothing when the Wi-Fi info has no server URL. Because the returned task is awaited
		/// here, faults raised during the connect are shown as MsgFailedToConnect with the whole
		/// exception chain, and the flag is then reset.
		/// </summary>
		public async Task ConnectOnWifi(WifiConnection wifi)
		{
			try
			{
				if (!string.IsNullOrEmpty(wifi.ConnectServerUrl))
				{
					await Connect(wifi.ConnectServerUrl, "00000", Playername, wifi);
				}
			}
			catch (Exception exp)
			{
				ShowLocalizedMessage(MessageType.MsgFailedToConnect, GetAllMessages(exp));
				ResetConnectingFlag();
			}
		}

		/// <summary>
		/// Returns the protocol's task without awaiting it. The catch below only sees exceptions
		/// thrown while setting up, and faults of the returned task go to the caller.
		/// </summary>
		public Task Connect(string serverUrl, string pin, string playername, WifiConnection wifi, string ticket = null, string group = null)
		{
			try
			{
				if (_connecting)
				{
					// Already connecting
					ShowLocalizedMessage(MessageType.MsgStillConnecting);
					return Task.CompletedTask;
				}

				// Handlers are attached only when the protocol is created, so repeat calls keep
				// the same subscriptions and only change the Url.
				if (Protocol == null)
				{
					Protocol = new KeypadProtocol();
					Protocol.OnRegistered += Protocol_OnRegistered;
					Protocol.OnError += (error) =>
					{
						// Before registration, an error ends the attempt by disabling the Wi-Fi
						// button. After registration, it shows the error and cancels the spinner
						// only while an attempt is in progress.
						if (!Protocol.IsRegistered)
						{
							_connecting = false;
							wifi?.DisableWifiButton();
						}
						else
						{
							wifi?.ShowError(error);
							if (_connecting)
							{
								CancelConnectionSpinner();
								_connecting = false;
							}
						}
					};
					Protocol.OnUnknownPin += Protocol_OnUnknownPin;
					Protocol.OnNameInUse += Protocol_OnNameInUse;
					Protocol.OnNoMoreSlots += Protocol_OnNoMoreSlots;
					Protocol.OnBlackListed += Protocol_OnBlackListed;
					Protocol.OnWrongServerVersion += Protocol_OnWrongServerVersion;
					Protocol.OnGetTicketAndGroup += Protocol_OnGetTicketAndGroup;
					Protocol.OnInvalidTicket += Protocol_OnInvalidTicket;
					Protocol.OnTicketInUse += Protocol_OnTicketInUse;
				}

				Protocol.Url = serverUrl;

				// A fresh GUID is offered as the default. If settings return that same value, no
				// uid was stored yet, so it is saved and reused on later connects.
				var defaultUid = Guid.NewGuid().ToString();
				var uid = GetSettingsValue("uid", defaultUid);
				if (uid == defaultUid) SetSettingsValue("uid", defaultUid);

				// Set only after every setup step has passed, so an exception above never leaves
				// the flag stuck at true.
				_connecting = true;
				ShowConnectionSpinner();
				return Protocol.ConnectAndRegisterKeypad(pin, Guid.Parse(uid), playername, ticket, group, false);
			}
			catch (Exception exc)
			{
				CancelConnectionSpinner();
				_connecting = false;
				ShowLocalizedMessage(MessageType.MsgFailedToConnect, GetAllMessages(exc));
				wifi?.DisableWifiButton();
				return Task.CompletedTask;
			}
		}

		private void Protocol_OnGetTicketAndGroup(bool getTicket, string [] groups)
		{
			OnGetTicket(getTicket, groups);

		}

		private void Protocol_OnTicketInUse(string name, int device)
		{
			OnTicketInUse(name, device);
		}

		private void Protocol_OnInvalidTicket()
		{
			OnInvalidTicket();
		}

		/// <summary>
		/// Concatenate all messages if we got several exceptions
		/// </summary>
		public string GetAllMessages(Exception exp)
		{
			// Walks the exception and each InnerException in turn, joining their messages with a
			// space; for example, outer "A" with inner "B" gives "A B".
			var msg = string.Empty;

			Exception curExp = exp;
			do
			{
				if (!string.IsNullOrEmpty(msg)) msg += " ";
				msg += string.IsNullOrEmpty(curExp.Message) ? string.Empty : curExp.Message;
				curExp = curExp.InnerException;
			} while (curExp != null); 

			return msg;
		}

		/// <summary>
		/// Shared by registration and every rejection handler, so each outcome both reopens Connect
		/// and hides the spinner.
		/// </summary>
		public void ResetConnectingFlag()
		{
			_connecting = false;
			CancelConnectionSpinner();
		}

		private void Protocol_OnNameInUse()
		{
			ResetConnectingFlag();
			ShowLocalizedMessage(MessageType.MsgNickInUse);
		}

		private void Protocol_OnUnknownPin(string pin)
		{
			ResetConnectingFlag();
			ShowLocalizedMessage(MessageType.MsgInvalidPin, pin);
		}

		private void Protocol_OnNoMoreSlots()
		{
			ResetConnectingFlag();
			ShowLocalizedMessage(MessageType.MsgNoMoreSlots);
		}

		private void Protocol_OnBlackListed(int secondsToWait)
		{
			ResetConnectingFlag();
			ShowLocalizedMessage(MessageType.MsgTooManyAttempts, secondsToWait);
		}

		private void Protocol_OnWrongServerVersion()
		{
			try
			{
				ResetConnectingFlag();
				ShowLocalizedMessage(MessageType.MsgOldServer);

				// close connection after a short delay so player can read error message
				Task.Delay(500).ContinueWith(t =>
				{
					// Runs in a continuation 500 ms later. The surrounding try only covers
					// scheduling it, not this call.
					Protocol.UnregisterAndClose();
				});
			}
			catch (Exception exp)
			{
				ShowMessage(exp.Message);
			}

		}

		/// <summary>
		/// A successful registration ends the attempt and hands control to the game screen.
		/// </summary>
		private void Protocol_OnRegistered()
		{
			ResetConnectingFlag();
			StartGameScreen();
		}
	}
}
