/*
 * Models the JSON reply of the parent-facing API as three string fields and decides success from
 * the ack value. One factory wraps a transport error into a fail result, and the other
 * deserializes a response body, falling back to that same fail result when parsing throws. Because
 * both failure paths share code "100", callers cannot tell transport errors from parse errors by
 * error_code alone.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using UnityEngine;

namespace TORBENIA.Airside.UnityCommonCode.Model
{
    [DataContractAttribute]
    public class ParentViewRequestResult
    {
        #region Constants

        private const string SUCCESS_ACK = "success";
        private const string FAIL_ACK = "fail";

        /// <summary>
        /// This code is used for network failures and for JSON parse failures alike.
        /// </summary>
        private const string WWW_ERROR_CODE = "100";
        private const string WWW_ERROR_MESSAGE_FORMAT = "Error while performing WWW request: {0}";

        private const int ERRORCODEPARSEFAIL_ERROR_CODE = 200;

        #endregion Constants

        [DataMember]
        public string ack;

        [DataMember]
        public string error_code;

        [DataMember]
        public string error_msg;

        #region Public API

        public bool IsSuccessful
        {
            get
            {
                // The comparison is case-sensitive, so "Success" counts as failure. A null ack,
                // such as from a reply without that key, also gives false.
                return string.Compare(ack, SUCCESS_ACK) == 0;
            }
        }

        public static ParentViewRequestResult WWWErrorRequestResult(string wwwError)
        {
            return new ParentViewRequestResult()
            {
                ack = FAIL_ACK,
                error_code = WWW_ERROR_CODE,
                error_msg = string.Format(WWW_ERROR_MESSAGE_FORMAT, wwwError)
            };
        }

        public static ParentViewRequestResult WWWSuccessRequestResult(string wwwText)
        {
            ParentViewRequestResult parentViewRequestResult = new ParentViewRequestResult();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ParentViewRequestResult));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(wwwText)))
            {
                try
                {
                    // DataMember names must match the JSON keys exactly. Unknown keys are ignored,
                    // and missing keys leave their fields null.
                    parentViewRequestResult = serializer.ReadObject(ms) as ParentViewRequestResult;
                }
                catch (Exception e)
                {
                    // The exception message is wrapped with the WWW error prefix, so a parse
                    // failure reads like a request failure.
                    parentViewRequestResult = WWWErrorRequestResult(e.Message);
                }
            }
            return parentViewRequestResult;
        }

        public override string ToString()
        {
            // A failed request formats as "[fail] [Error:100:Error while performing WWW request:
            // ...]".
            return string.Format("[{0}] [Error:{1}:{2}]", ack, error_code, error_msg);
        }

        #endregion Public API

    }
}
