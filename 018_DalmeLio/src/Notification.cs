/*
 * Holds the data for a Notifications.Wpf notification, filled in once by Create through private
 * setters, except Icon, which stays publicly settable.
 */
using System;

using Notifications.Wpf;

internal sealed class Notification
{
	private string title;
	private string message;
	private NotificationType type;
	private bool persistent;
	private string secondaryText;
	private string icon;

	public string Title
	{
		get { return title; }
		private set { title = value; }
	}

	public string GetMessage() => message;

	private void SetMessage( string value )
	{
		message = value;
	}

	public NotificationType Type
	{
		get { return type; }
		private set { type = value; }
	}

	public bool IsPersistent() => persistent;

	private void SetPersistent( bool value )
	{
		persistent = value;
	}

	public string GetSecondaryText() => secondaryText;

	private void SetSecondaryText( string value )
	{
		secondaryText = value;
	}

	public string Icon
	{
		get { return icon; }
		set { icon = value; }
	}

	public static Notification Create( string title, string message, NotificationType type, string icon, bool isPersistent, string secondaryText, bool useDefaultIcon )
	{
		// A non-empty icon always wins, and with useDefaultIcon false an empty icon is kept as
		// given. Each of the four known types gets its own table icon. Any other type value throws
		// ArgumentOutOfRangeException, but only when a default icon is needed.
		if( string.IsNullOrEmpty( icon ) && useDefaultIcon )
		{
			switch( type )
			{
				case NotificationType.Information:
					icon = StringTable.Lookup( -1905534059 );
					break;
				case NotificationType.Success:
					icon = StringTable.Lookup( -1905534043 );
					break;
				case NotificationType.Warning:
					icon = StringTable.Lookup( -1905534027 );
					break;
				case NotificationType.Error:
					icon = StringTable.Lookup( -1905534134 );
					break;
				default:
					throw new ArgumentOutOfRangeException( StringTable.Lookup( -1905534111 ), type, null );
			}
		}

		var notification = new Notification { Title = title };
		notification.SetMessage( message );
		notification.Type = type;
		notification.SetPersistent( isPersistent );
		notification.SetSecondaryText( secondaryText );
		notification.Icon = icon;
		return notification;
	}
}
