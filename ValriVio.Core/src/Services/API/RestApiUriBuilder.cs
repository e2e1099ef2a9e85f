/*
 * Builds a full backend request URI from a base web service address, a service version that picks
 * the path, an optional domain, and the query pairs inherited from the query builder. ToUri first
 * turns every pair into a key=value string with the inherited selector for the current encode
 * mode. It then combines path and query through UriBuilder for the three encoding modes, or by
 * plain string concatenation for None. Query must be set before ToUri or ToString is called.
 */
using MvvmCross;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using System;
using System.Linq;
using System.Text;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public class RestApiUriBuilder : RestQueryBuilder
    {
        public RestApiUriBuilder()
        {

        }

        public string WebServiceURI { get; set; }

        public SeldenorWebServiceVersion ServiceVersion { get; set; }

        public string Domain { get; set; }

        public Uri ToUri()
        {
            Func<System.Collections.Generic.IList<string>, Uri> func;
            // All three encoding modes share one assembly path because QuerySelector has already
            // encoded the pairs; only None takes the concatenating path.
            switch (EncodeMode)
            {
                case UrlEncodeMode.UrlEncoded:
                    func = CreateEncodedUri;
                    break;
                case UrlEncodeMode.EscapedUriString:
                    func = CreateEncodedUri;
                    break;
                case UrlEncodeMode.EscapedDataString:
                    func = CreateEncodedUri;
                    break;
                case UrlEncodeMode.None:
                    func = CreateUnencodedUri;
                    break;
                default:
                    throw new NotSupportedException(string.Format("UrlEncodeMode {0} is not supported", EncodeMode));
            }

            // A null Query makes Select throw ArgumentNullException.
            return func(Query.Select(QuerySelector).ToList());
        }

        public override string ToString()
        {
            return ToUri().ToString();
        }

        private Uri CreateEncodedUri(System.Collections.Generic.IList<string> queryParams)
        {
            string uri;
            // For base W the path becomes W/RestAPI, W/webapi/D/ for domain D, or
            // W/webapi/v2/default.
            switch (ServiceVersion)
            {
                case SeldenorWebServiceVersion.RestAPI:
                    uri = WebServiceURI + "/RestAPI";
                    break;
                case SeldenorWebServiceVersion.WebAPIv1:
                    // Only the v1 path contains the domain, so only that path rejects a null or
                    // empty one.
                    if (string.IsNullOrEmpty(Domain))
                        throw new InvalidOperationException("Domain must be non-empty string");
                    uri = WebServiceURI + "/webapi/" + Domain + @"/";
                    break;
                case SeldenorWebServiceVersion.WebAPIv2:
                    uri = WebServiceURI + "/webapi/v2/default";
                    break;
                default:
                    throw new NotSupportedException(string.Format("Service {0} is not supported", ServiceVersion));
            }
            // UriBuilder adds the leading question mark to the joined pairs.
            return new UriBuilder(uri)
            {
                Query = CreateEncodedQuery(queryParams)
            }.Uri;
        }

        private Uri CreateUnencodedUri(System.Collections.Generic.IList<string> queryParams)
        {
            var stringBuilder = new StringBuilder();
            switch (ServiceVersion)
            {
                case SeldenorWebServiceVersion.RestAPI:
                    stringBuilder.Append(WebServiceURI);
                    stringBuilder.Append("/RestAPI");
                    break;
                case SeldenorWebServiceVersion.WebAPIv1:
                    if (string.IsNullOrEmpty(Domain))
                        throw new InvalidOperationException("Domain must be non-empty string");
                    stringBuilder.Append(WebServiceURI);
                    stringBuilder.Append("/webapi/");
                    stringBuilder.Append(Domain);
                    stringBuilder.Append('/');
                    break;
                case SeldenorWebServiceVersion.WebAPIv2:
                    stringBuilder.Append(WebServiceURI);
                    stringBuilder.Append("/webapi/v2/default");
                    break;
                default:
                    throw new NotSupportedException(string.Format("Service {0} is not supported", ServiceVersion));
            }
            // The question mark is added only when there is at least one pair, so a call with no
            // pairs ends at the path.
            if (queryParams.Any())
            {
                stringBuilder.Append('?');
                stringBuilder.Append(CreateUnencodedQuery(queryParams));
            }
            // The text is parsed exactly as built; new Uri throws if the base address is not
            // absolute or the result is malformed.
            return new Uri(stringBuilder.ToString());
        }
    }
}
