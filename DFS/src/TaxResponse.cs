/*
 * Carries a server reply back from SendAnyRequestAsync: either the RroInfoResponse as given or
 * fields copied out of a CheckResponse, with isRrroInfo telling the two apart.
 */
using Google.Protobuf;

namespace DFS
{
    public class TaxResponse
    {
        public string errorMessage;
        public string id;
        public byte[] signData;
        public byte[] signId;
        public RroInfoResponse RroInfo = null;
        public CheckResponse.Types.Status requestStatus;

        public bool isRrroInfo()
        {
            if (RroInfo == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Leaves id, the byte arrays and requestStatus at their defaults.
        /// </summary>
        public TaxResponse(RroInfoResponse rroInfo)
        {
            RroInfo = rroInfo;
        }

        public TaxResponse(CheckResponse checkResponse)
        {
            errorMessage = checkResponse.ErrorMessage;
            signData = checkResponse.DataSign.ToByteArray();
            signId = checkResponse.IdSign.ToByteArray();
            id = checkResponse.Id;
            requestStatus = checkResponse.Status;
        }


    }
}
