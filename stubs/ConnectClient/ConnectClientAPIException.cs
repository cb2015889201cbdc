// Stands in for the exception type of the sign-in service client library. Detail holds the raw
// service error text ({"errorId":"...","errorMessage":"..."}).
using System;

namespace Bentley.Connect.Client.API
{
    public class ConnectClientAPIException : Exception
    {
        public ConnectClientAPIException(string errorId, string errorMessage)
            : base(errorMessage)
        {
            Detail = "{\"errorId\":\"" + errorId + "\",\"errorMessage\":\"" + errorMessage + "\"}";
        }

        public string Detail { get; private set; }
    }
}
