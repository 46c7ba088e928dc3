// Stand-in for Firebase Cloud Messaging (push notification service), Firebase.Messaging: the game
// can subscribe to topics and listen for a token and messages, but no token or message is ever
// delivered.
using System;
using UnityEngine;

namespace Firebase.Messaging
{
	public class FirebaseMessage
	{
		public string From { get { return null; } }
	}

	public class TokenReceivedEventArgs : EventArgs
	{
		public string Token { get { return null; } }
	}

	public class MessageReceivedEventArgs : EventArgs
	{
		public FirebaseMessage Message { get { return null; } }
	}

	public static class FirebaseMessaging
	{
		public static event EventHandler<TokenReceivedEventArgs> TokenReceived { add { } remove { } }
		public static event EventHandler<MessageReceivedEventArgs> MessageReceived { add { } remove { } }

		public static void Subscribe(string topic)
		{
			Debug.Log("[Firebase.Messaging] subscribe " + topic);
		}

		public static void Unsubscribe(string topic)
		{
			Debug.Log("[Firebase.Messaging] unsubscribe " + topic);
		}
	}
}
