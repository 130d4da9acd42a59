/*
 * Defines one exception type per failure that the DFS exchange protocol can report, so callers can
 * catch each case on its own. Every type except OtherDfsStatusException implements IDescriptable
 * and returns a fixed Ukrainian description, while the constructor's message holds the raw error
 * text. BadHashException is the only type that carries data: the hash the server expects, which
 * FindNewHashInErrorString can extract from the error text. None of these types derive from
 * DfsException, so catching DfsException does not catch them.
 */
using System;

namespace ExceptionsLibrary
{
    // Помилки базового обмінного протоколу

    public class BadHashException : Exception, IDescriptable
    {
        /// <summary>
        /// Hash the server reports it holds, stored as passed to the constructor. An empty string
        /// from a failed extraction is kept as is.
        /// </summary>
        public string newHash;
        /// <summary>
        /// The constructor does not set this public field, so it stays null unless a caller assigns
        /// it, for example with the value from FindOldHashInErrorString.
        /// </summary>
        public string sendedHash;
        public BadHashException(string message, string newHash)
            : base(message)
        {
            this.newHash = newHash;
        }

        /// <summary>
        /// This text is the same for every instance, whatever the message says.
        /// </summary>
        public string GetDescription => "Невірний хеш попереднього чеку";
    }
    public class ErrorTypeException : Exception, IDescriptable
    {
        public ErrorTypeException(string message)
            : base(message)
        { }

        /// <summary>
        /// The description is empty, so for this type only Message carries information.
        /// </summary>
        public string GetDescription => "";
    }
    public class ErrorCheckException : Exception, IDescriptable
    {
        public ErrorCheckException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Помилка типу посилки";
    }
    public class ErrorNotOpenShiftException : Exception, IDescriptable
    {
        public ErrorNotOpenShiftException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The description says no cash shift is open on the server.
        /// </summary>
        public string GetDescription => "Не відкрита касова зміна на сервері";
    }
    public class ErrorNotPrevZreportException : Exception, IDescriptable
    {
        public ErrorNotPrevZreportException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Нема Z-звіту за попередній день";
    }
    public class ErrorNotRegisteredRroException : Exception, IDescriptable
    {
        public ErrorNotRegisteredRroException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Не зареєстровано пРРО, помилка може мати періодичний характер";
    }
    public class ErrorNotRegisteredSignerException : Exception, IDescriptable
    {
        public ErrorNotRegisteredSignerException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Не зареєстрований підписант (касир)";
    }
    public class ErrorOffline168Exception : Exception, IDescriptable
    {
        public ErrorOffline168Exception(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The description names the 168-hour offline limit; past that limit the register is
        /// blocked.
        /// </summary>
        public string GetDescription => "РРО заблокований, перевищено ліміт 168 годин офлайну";
    }
    public class ErrorOfflineIdException : Exception, IDescriptable
    {
        public ErrorOfflineIdException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Невірний оффлайн ID";
    }
    public class ErrorSaveException : Exception, IDescriptable
    {
        public ErrorSaveException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// The description points to a write failure on the DFS server, most likely from overload.
        /// </summary>
        public string GetDescription => "Помилка запису на сервері ДФС, імовірне перенавантаження";
    }
    public class ErrorUnknownException : Exception, IDescriptable
    {
        public ErrorUnknownException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Невідома помилка на сервері ДФС";
    }
    public class ErrorVerefyException : Exception, IDescriptable
    {
        public ErrorVerefyException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Помилка перевірки підпису";
    }
    public class ErrorXmlException : Exception, IDescriptable
    {
        public ErrorXmlException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Невірний формат XML (структура, фіскальний номер)";
    }
    public class ErrorXmlChkException : Exception, IDescriptable
    {
        public ErrorXmlChkException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Невірний формат XML чеку";
    }
    public class ErrorXmlDateException : Exception, IDescriptable
    {
        public ErrorXmlDateException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Невірний формат XML дати, або не відповідає системній даті на сервері";
    }
    public class ErrorXmlZreportException : Exception, IDescriptable
    {
        public ErrorXmlZreportException(string message)
            : base(message)
        {
        }

        public string GetDescription => "Невірний формат Z-звіту";
    }

    /// <summary>
    /// Used for statuses that have no dedicated type. It does not implement IDescriptable, so a
    /// cast to IDescriptable fails for it.
    /// </summary>
    public class OtherDfsStatusException : Exception
    {
        public OtherDfsStatusException(string message)
            : base(message)
        { }
    }
}
