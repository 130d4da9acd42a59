/*
 * Holds the fiscal number and signed bytes that request types share; subclasses store the
 * signature in signData.
 */
namespace DFS
{
    public abstract class SendDataBase
    {
        protected byte[] signData;
        public string FN;
        public SendDataBase(string fiscNum)
        {
            FN = fiscNum;
        }

        public byte[] GetSignData()
        {
            return signData;
        }
    }
}
