/*
 * Sends an image to the Vision images:annotate endpoint and returns the text read from it.
 * DetectText wraps the bytes in the nested request models and posts them through RestHelpers on a
 * shared HttpClient. It then walks the nested response models down to the first annotation's text.
 * It returns null when the call fails or no text comes back, and the constructor stores the key
 * that each call appends to the request path.
 */
using FileSearch.App.BL.Interfaces;
using Valrotra.XamSupport.Rest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using FileSearch.ModeloAPI;
using System.Net.Http;

namespace FileSearch.App.BL
{
	public class GoogleOCRService : IOCRService
	{
        #region Modelos auxiliares para solicitud/respuesta del servidor. Copiados de documentación de GoogleAPI
        /// <summary>
        /// These models carry the JSON field names as written, so renaming a lowercase property
        /// changes the request payload or leaves a response field unread.
        /// </summary>
        class Image
        {
            /// <summary>
            /// Json.NET writes a byte array as a base64 string, so the raw image bytes go out
            /// base64-encoded inside the request body.
            /// </summary>
            public byte[] content { get; set; }
        }

        class Feature
        {
            public string type { get; set; }
        }

        class Request
        {
            public Image image { get; set; }
            public List<Feature> features { get; set; }
        }

        class RequestObject
        {
            public List<Request> requests { get; set; }
        }

        class FullTextAnnotation
        {
            public string text { get; set; }
        }

        class Response
        {
            public FullTextAnnotation fullTextAnnotation { get; set; }
        }

        class ResponseObject
        {
            public List<Response> responses { get; set; }
        }
        #endregion Modelos auxiliares para solicitud/respuesta del servidor. Copiados de documentación de GoogleAPI

        #region IOCRService implementation

        public async Task<string> DetectText(byte[] ImageData)
        {
            // One request holding one TEXT_DETECTION feature is sent, which is why only the first
            // entry of the responses list is read afterwards.
            RequestObject SolicitudImagenAnalisis = new RequestObject()
            {
                requests = new List<Request>()
                {
                    new Request()
                    {
                        image = new Image() { content = ImageData },
                        features = new List<Feature>()
                        {
                            new Feature() { type = "TEXT_DETECTION" }
                        }
                    }
                }
            };

            // One HttpClient serves every call. The key travels in the query string, so it
            // appears in the request URL.
            var response = await RestHelpers.Post<ResponseObject>(Cliente, Environment.GetEnvironmentVariable("GOOGLE_APIS_URL") ?? "https://vision.googleapis.com/", $"/v1/images:annotate?key={ApiKey}", 
                    null, SolicitudImagenAnalisis, new ResponseObject { }, "");

            // Both checks must pass; otherwise the caller gets null, the same value it gets for an
            // image with no detected text.
            if (response.ResponseSuccess && response.ResponseContents != null)
            {
                // An empty responses list or a missing fullTextAnnotation ends the ?. chain in
                // null rather than throwing.
                return response.ResponseContents?.responses?.FirstOrDefault()?.fullTextAnnotation?.text;
            }

            return null;
        }

        #endregion IOCRService implementation

        #region Constructors
        string ApiKey { get; set; }
        /// <summary>
        /// Being static, it is shared by every instance, while each instance keeps its own ApiKey.
        /// </summary>
        static readonly HttpClient Cliente = new HttpClient();

        public GoogleOCRService(string ApiKey)
        {
            this.ApiKey = ApiKey;
        }
        #endregion Constructors
    }
}
