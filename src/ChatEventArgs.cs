using System;

/// <summary>
/// What Chat's events carry: the server's message and the room it concerns.
/// </summary>
public class ChatEventArgs : EventArgs
{
    public ChatMessage Message {get; private set;}
    public int         RoomId  {get; private set;}

	public ChatEventArgs(ChatMessage message)
	{
		Message = message;
		RoomId = message.roomId;
	}
}
