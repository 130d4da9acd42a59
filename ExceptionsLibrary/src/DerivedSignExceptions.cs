/*
 * Defines the exceptions for the digital signing layer, in two groups. The two timestamp types
 * derive from the gRPC RpcException with status Cancelled, so a catch for RpcException also
 * catches them. The other types derive from Exception and expose the signing library's numeric
 * result code through ISignerExceptionCode. Every type here implements IDescriptable with a fixed
 * Ukrainian description.
 */
using Grpc.Core;
using System;

namespace ExceptionsLibrary
{
    public class SignTimeStampException : RpcException, IDescriptable
    {
        /// <summary>
        /// The message becomes the exception's Message, and the status is always the default
        /// Cancelled one with no detail of its own.
        /// </summary>
        public SignTimeStampException(string message)
            : base(Status.DefaultCancelled, message)
        {
        }

        public string GetDescription => "Помилка отримання позначки часу, проблеми з доступністю серверу TSP";
    }

    /// <summary>
    /// Same base and status as SignTimeStampException, but the description names a failure to parse
    /// the timestamp rather than to obtain it.
    /// </summary>
    public class SignTimeStampBrokenException : RpcException, IDescriptable
    {
        public SignTimeStampBrokenException(string message)
            : base(Status.DefaultCancelled, message)
        {
        }

        public string GetDescription => "Помилка розбору позначки часу";
    }

    public class SignKeyExpireException : Exception, ISignerExceptionCode, IDescriptable
    {
        /// <summary>
        /// Numeric result code from the failing signing library call. It is set once in the
        /// constructor and read through ResultCode.
        /// </summary>
        int resultCode;

        /// <summary>
        /// The code is stored exactly as given, with no range check.
        /// </summary>
        public SignKeyExpireException(string message, int code)
            : base(message)
        {
            resultCode = code;
        }
        public string GetDescription => "Сертифікат не дійсний";
        public int ResultCode => resultCode;
    }
    public class SignSetSettingsFilePathException : Exception, ISignerExceptionCode, IDescriptable
    {
        int resultCode;

        public SignSetSettingsFilePathException(string message, int code)
            : base(message)
        {
            resultCode = code;
        }
        public string GetDescription => "Помилка встановлення папки налаштувань підпису";
        public int ResultCode => resultCode;
    }
    /// <summary>
    /// Raised when the signing library fails to initialise; ResultCode holds its code.
    /// </summary>
    public class SignInitilizeException : Exception, ISignerExceptionCode, IDescriptable
    {
        int resultCode;

        public SignInitilizeException(string message, int code)
            : base(message)
        {
            resultCode = code;
        }
        public string GetDescription => "Помилка ініціалізації бібліотеки цифрового підпису";
        public int ResultCode => resultCode;
    }
    public class SignSetModeSettingsException : Exception, ISignerExceptionCode, IDescriptable
    {
        int resultCode;

        public SignSetModeSettingsException(string message, int code)
            : base(message)
        {
            resultCode = code;
        }
        public string GetDescription => "Помилка встановлення параметрів взаємодії з серверами ЦСК";
        public int ResultCode => resultCode;
    }
    public class SignSetFileStoreSettingsException : Exception, ISignerExceptionCode, IDescriptable
    {
        int resultCode;

        public SignSetFileStoreSettingsException(string message, int code)
            : base(message)
        {
            resultCode = code;
        }
        public string GetDescription => "Помилка встановлення параметрів файлового сховища, розташування сертифікатів";
        public int ResultCode => resultCode;
    }
    /// <summary>
    /// The description names a failure to read the key.
    /// </summary>
    public class SignReadPrivateKeyFileException : Exception, ISignerExceptionCode, IDescriptable
    {
        int resultCode;

        public SignReadPrivateKeyFileException(string message, int code)
            : base(message)
        {
            resultCode = code;
        }
        public string GetDescription => "Помилка зчитування ключа";
        public int ResultCode => resultCode;
    }
    /// <summary>
    /// The description names a failure to read signed data; ResultCode holds the library's code.
    /// </summary>
    public class SignVerifyDataInternalException : Exception, ISignerExceptionCode, IDescriptable
    {
        int resultCode;

        public SignVerifyDataInternalException(string message, int code)
            : base(message)
        {
            resultCode = code;
        }
        public string GetDescription => "Помилка читання підписаних даних";
        public int ResultCode => resultCode;
    }
}
