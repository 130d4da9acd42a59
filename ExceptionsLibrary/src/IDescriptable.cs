/*
 * Declares two contracts: a fixed user-facing description, and a numeric result code from the
 * signing library.
 */
namespace ExceptionsLibrary
{
    public interface IDescriptable
    {
        string GetDescription { get; }
    }
    public interface ISignerExceptionCode
    {
        int ResultCode { get; }
    }
}
