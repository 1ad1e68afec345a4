/*
 * Sends SMS through the Alibaba Cloud Dysmsapi SDK. A client is built from a Config holding a key
 * id, secret and endpoint, taken either from fixed values or from a MySP settings object. SendMsg
 * builds a SendSmsRequest from the MySP sign name, template code and template parameters plus one
 * phone number, calls SendSmsWithOptions with default runtime options and logs the JSON response.
 * Main2222 runs the same flow with fixed values and only reports errors, while SendMsg rethrows
 * failures as a TeaException so its caller can mark the message as failed.
 */
using System;
using System.Collections.Generic;
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.TeaUtil.Models;
using AlibabaCloud.TeaUtil;
using AlibabaCloud.SDK.Dysmsapi20170525.Models;
using Tea;
using AlibabaCloud.TeaConsole;

namespace IxbeVex
{
    public class AlibabaCloudSP
    {
        /// <summary>
        /// 使用AK&SK初始化账号Client
        /// </summary>
        /// <returns>Client</returns>
        /// <throws>Exception</throws>
        public static AlibabaCloud.SDK.Dysmsapi20170525.Client CreateClient()
        {
            // Values are fixed here, so this overload ignores any MySP settings.
            var config = new AlibabaCloud.OpenApiClient.Models.Config
            {
                AccessKeyId = "YOUR_ACCESS_KEY_ID",
                AccessKeySecret = "YOUR_ACCESS_KEY_SECRET",
                // Endpoint 请参考 https://api.aliyun.com/product/Dysmsapi
                Endpoint = "dysmsapi.aliyuncs.com"
            };
            // A new client is built on every call and nothing is cached between sends.
            return new AlibabaCloud.SDK.Dysmsapi20170525.Client(config);
        }
        /// <summary>
        /// Credentials and endpoint come from the MySP settings.
        /// </summary>
        public static AlibabaCloud.SDK.Dysmsapi20170525.Client CreateClient(MySP mySP)
        {
            #region See your accessKey and accessSecret in Aliyun console, https://ram.console.aliyun.com/manage/ak  
            // Values are read from mySP when the client is built, so later edits to the settings
            // only affect clients created afterwards.
            var config = new AlibabaCloud.OpenApiClient.Models.Config
            {
                AccessKeyId = mySP.AccessKeyId,
                AccessKeySecret = mySP.AccessKeySecret,
                // Endpoint 请参考 https://api.aliyun.com/product/Dysmsapi
                Endpoint = mySP.Endpoint
            };
            #endregion
            return new AlibabaCloud.SDK.Dysmsapi20170525.Client(config);
        }
        /// <summary>
        /// Sends one SMS built entirely from fixed values; unlike SendMsg it returns normally on
        /// failure after passing the message to AssertAsString.
        /// </summary>
        public static void Main2222(string[] args)
        {
            AlibabaCloud.SDK.Dysmsapi20170525.Client client = CreateClient();
            // TemplateParam is a JSON object string whose keys fill the template's placeholders.
            SendSmsRequest sendSmsRequest = new SendSmsRequest
            {
                SignName = "示例短信",
                TemplateCode = "YOUR_TEMPLATE_CODE",
                PhoneNumbers = "13800000000",
                TemplateParam = "{\"code\":\"1234\",\"name\":\"1234\",\"PV\":\"1234\",\"SV\":\"1234\"}"
            };
            // Default runtime options; nothing is customised here.
            AlibabaCloud.TeaUtil.Models.RuntimeOptions runtime = new AlibabaCloud.TeaUtil.Models.RuntimeOptions();
            try
            {
                AlibabaCloud.TeaConsole.Client.Log(AlibabaCloud.TeaUtil.Common.ToJSONString(client.SendSmsWithOptions(sendSmsRequest, runtime)));
            }
            catch (TeaException error)
            {
                AlibabaCloud.TeaUtil.Common.AssertAsString(error.Message);
            }
            catch (Exception _error)
            {
                // Non-SDK exceptions are wrapped so both branches handle a TeaException message
                // the same way.
                TeaException error = new TeaException(new Dictionary<string, object>
                {
                    { "message", _error.Message }
                });
                AlibabaCloud.TeaUtil.Common.AssertAsString(error.Message);
            }
        }
        /// <summary>
        /// The SMS body comes only from mySP.TemplateParam; the phone argument is the single
        /// per-call value.
        /// </summary>
        public static void SendMsg(MySP mySP,string phone)
        {
            AlibabaCloud.SDK.Dysmsapi20170525.Client client = CreateClient(mySP);
            SendSmsRequest sendSmsRequest = new SendSmsRequest
            {
                SignName = mySP.SignName,
                TemplateCode = mySP.TemplateCode,
                PhoneNumbers =phone,
                TemplateParam = mySP.TemplateParam
            };
            AlibabaCloud.TeaUtil.Models.RuntimeOptions runtime = new AlibabaCloud.TeaUtil.Models.RuntimeOptions();
            try
            {
                // The response is serialized and logged, but its contents are not checked, so this
                // method returns normally whenever the call itself does not throw.
                AlibabaCloud.TeaConsole.Client.Log(AlibabaCloud.TeaUtil.Common.ToJSONString(client.SendSmsWithOptions(sendSmsRequest, runtime)));
            }
            catch (TeaException error)
            {
                // Failures are handed to AssertAsString, then rethrown so the caller records the failure.
                AlibabaCloud.TeaUtil.Common.AssertAsString(error.Message);
                throw;
            }
            catch (Exception _error)
            {
                // Wrapping keeps only the message text, so the caller sees a TeaException rather
                // than the original exception type or stack trace.
                TeaException error = new TeaException(new Dictionary<string, object>
                {
                    { "message", _error.Message }
                });
                AlibabaCloud.TeaUtil.Common.AssertAsString(error.Message);
                throw error;
            }
        }
    }
}
