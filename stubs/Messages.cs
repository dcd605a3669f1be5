// Stand-in for the host environment: the message storage behind the host's message list.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Messages
{
    public enum Severity
    {
        Error,
        Warning,
        Information
    }

    public interface IMessageCategory
    {
        string Text { get; }
    }

    public interface IMessage
    {
        string Text { get; }

        Severity Severity { get; }
    }

    public interface IMessageServiceWithKeys
    {
    }

    public interface IMessageStorage
    {
        void AddMessage(IMessageCategory category, IMessage message);

        void ClearMessages(IMessageCategory category);
    }

    [TypeGuid("{8C9D0E1F-2A3B-4C4D-9E5F-60718293A4B5}")]
    public class BuildMessageCategory : IMessageCategory
    {
        public static readonly BuildMessageCategory Singleton = new BuildMessageCategory();

        public string Text
        {
            get { return "Build"; }
        }
    }

    public class HostMessage : IMessage
    {
        public HostMessage(string stText, Severity severity)
        {
            Text = stText;
            Severity = severity;
        }

        public string Text { get; private set; }

        public Severity Severity { get; private set; }
    }

    /// <summary>
    /// The messages of each category, in the order they came.
    /// </summary>
    [TypeGuid("{A1B2C3D4-E5F6-4718-8293-A4B5C6D7E8F9}")]
    public class MessageStorage : IMessageStorage
    {
        private readonly List<KeyValuePair<IMessageCategory, IMessage>> _liMessages = new List<KeyValuePair<IMessageCategory, IMessage>>();

        public event EventHandler MessagesChanged;

        public void AddMessage(IMessageCategory category, IMessage message)
        {
            _liMessages.Add(new KeyValuePair<IMessageCategory, IMessage>(category, message));
            OnMessagesChanged();
        }

        public void ClearMessages(IMessageCategory category)
        {
            _liMessages.RemoveAll(entry => entry.Key == category);
            OnMessagesChanged();
        }

        /// <summary>
        /// Every message with its category, for the message list.
        /// </summary>
        public KeyValuePair<IMessageCategory, IMessage>[] GetMessages()
        {
            return _liMessages.ToArray();
        }

        public IMessage[] GetMessages(IMessageCategory category)
        {
            return _liMessages.Where(entry => entry.Key == category).Select(entry => entry.Value).ToArray();
        }

        private void OnMessagesChanged()
        {
            if (MessagesChanged != null)
            {
                MessagesChanged(this, EventArgs.Empty);
            }
        }
    }
}
