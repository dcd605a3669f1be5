/*
 * Defines the message category and message type used to report POU location problems in the shared
 * message storage. ShowMessage wraps text in a POULocationMessage and adds it under
 * POULocationMessageCategory.Singleton, and ClearMessages removes everything stored under that
 * same instance. Both must keep using the singleton so that clearing finds the messages that were
 * added.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension
{
    /// <summary>
    /// Singleton implementation of IMessageCategory for embedded
    /// </summary>
    [TypeGuid("{10FF6560-3B5F-4A6E-BF8B-F5509C618E13}")]
    public class POULocationMessageCategory : IMessageCategory
    {
        public static readonly POULocationMessageCategory Singleton = new POULocationMessageCategory();

        #region IMessageCategory Members

        public Icon Icon
        {
            get 
            {
                // The category supplies no icon.
                return null; 
            }
        }

        public string Text
        {
            get 
            {
                return Resources.Message_Category; 
            }
        }

        #endregion
    }

    /// <summary>
    /// Implements the generic message type for translation messages.
    /// </summary>
    [TypeGuid("{6DDC7DC0-F328-42DF-8AF2-1BF5C35AA6E1}")]
    public class POULocationMessage : IMessage
    {
        /// <summary>
        /// The defaults of -1, Guid.Empty, empty text and Error apply only with the parameterless
        /// constructor; the other constructor sets every field.
        /// </summary>
        private int     _nProjectHandle = -1;
        private Guid    _objectGuid = Guid.Empty;
        private short   _nOffset;
        private short   _nLength;
        private long    _nPosition;
        private string  _stText = String.Empty;
        private Severity _severity = Severity.Error;


        public POULocationMessage()
        {

        }

        /// <summary>
        /// Arguments are stored as given without checks; offset and length are short, so callers
        /// must keep them within that range.
        /// </summary>
        public POULocationMessage(int nProjectHandle, Guid objectGuid, string stMessage, Severity severity, short nOffset, short nLength, long nPosition)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _stText = stMessage;
            _severity = severity;
            _nLength = nLength;
            _nOffset = nOffset;
            _nPosition = nPosition;
        }

        #region IMessage Members

        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return _objectGuid; }
        }

        public long Position
        {
            get { return _nPosition; }
        }

        public short PositionOffset
        {
            get { return _nOffset; }
        }

        public short Length
        {
            get { return _nLength; }
        }

        public string Text
        {
            get { return _stText; }
        }

        public Severity Severity
        {
            get { return _severity; }
        }

        #endregion
        /// <summary>
        /// Deletes all messages of this category from MessageStorage.
        /// </summary>
        public static void ClearMessages()
        {
            // Removal goes by category instance, so every message added through either ShowMessage
            // overload is affected.
            APEnvironment.MessageStorage.ClearMessages(POULocationMessageCategory.Singleton);
        }

        /// <summary>
        /// Adds the given message with ProjectHandle, MetaObject-Guid and Severity
        /// im Messagefenster
        /// </summary>
        public static void ShowMessage(string strMessage, int ProjectHandle, Guid objGuid, Severity sev)
        {
            // Position, offset and length are all zero, so the message carries no text position
            // within the object.
            POULocationMessage msg = new POULocationMessage(ProjectHandle, objGuid, strMessage, sev, 0, 0, 0);
            APEnvironment.MessageStorage.AddMessage(POULocationMessageCategory.Singleton, msg);
        }
        /// <summary>
        /// Adds the given message with Severity
        /// im Messagefenster
        /// </summary>
        public static void ShowMessage(string strMessage, Severity sev)
        {
            // Uses project handle 0 and Guid.Empty, so the message names no project object.
            POULocationMessage msg = new POULocationMessage(0, Guid.Empty, strMessage, sev, 0, 0, 0);
            APEnvironment.MessageStorage.AddMessage(POULocationMessageCategory.Singleton, msg);
        }
    }
}
