/*
 * Extends the base reply with email status fields for the initial request and supplies its own
 * factory methods. Those factories hide the base ones with `new` rather than overriding them, so
 * callers must name this type to get results that include the email fields.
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
    public class GenerateInitialRequestResult : ParentViewRequestResult
    {
        [DataMember]
        public string email_status;

        [DataMember]
        public string email_reject_reason;

        #region Public API

        public static new GenerateInitialRequestResult WWWErrorRequestResult(string wwwError)
        {
            // The base factory is reused so the fail ack, the "100" code and the message prefix
            // stay identical. The email fields are set to empty strings instead of null.
            var prr = ParentViewRequestResult.WWWErrorRequestResult(wwwError);

            return new GenerateInitialRequestResult()
            {
                ack = prr.ack,
                error_code = prr.error_code,
                error_msg = prr.error_msg,
                email_status = string.Empty,
                email_reject_reason = string.Empty
            };
        }

        public static new GenerateInitialRequestResult WWWSuccessRequestResult(string wwwText)
        {
            GenerateInitialRequestResult generateInitialRequestResult = new GenerateInitialRequestResult();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(GenerateInitialRequestResult));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(wwwText)))
            {
                try
                {
                    // The serializer is built for this type, so JSON keys email_status and
                    // email_reject_reason fill the extra fields. Any missing key leaves its field
                    // null.
                    generateInitialRequestResult = serializer.ReadObject(ms) as GenerateInitialRequestResult;
                }
                catch (Exception e)
                {
                    // Malformed or empty JSON becomes a fail result whose message is the exception
                    // text, so IsSuccessful is false.
                    generateInitialRequestResult = WWWErrorRequestResult(e.Message);
                }
            }
            return generateInitialRequestResult;
        }

        public override string ToString()
        {
            // For example, this might produce "[success] [Error::] [Email:sent:]" when the error
            // fields are empty.
            return string.Format("{0} [Email:{1}:{2}]", base.ToString(), email_status, email_reject_reason);
        }

        #endregion Public API
    }
}
