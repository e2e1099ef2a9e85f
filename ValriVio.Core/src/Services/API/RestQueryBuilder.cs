/*
 * Turns a dictionary of query pairs into a query string, with EncodeMode choosing how values are
 * escaped. The QuerySelector property maps the mode to a per-pair formatter. ToString and the
 * derived URI builder apply that formatter to every pair in dictionary enumeration order, then
 * join the results with ampersands. Keys are always inserted as given; only values are escaped.
 */
using MvvmCross;
using ValriVio.Core.Models.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public class RestQueryBuilder
    {
        public Dictionary<string, string> Query { get; set; }

        public UrlEncodeMode EncodeMode { get; set; }

        public RestQueryBuilder()
        {

        }

        public override string ToString()
        {
            Func<System.Collections.Generic.IList<string>, string> func;
            switch (EncodeMode)
            {
                case UrlEncodeMode.UrlEncoded:
                    func = CreateEncodedQuery;
                    break;
                case UrlEncodeMode.EscapedUriString:
                    func = CreateEncodedQuery;
                    break;
                case UrlEncodeMode.EscapedDataString:
                    func = CreateEncodedQuery;
                    break;
                case UrlEncodeMode.None:
                    func = CreateUnencodedQuery;
                    break;
                default:
                    // An enum value outside the four known modes is rejected here, and again in
                    // QuerySelector.
                    throw new NotSupportedException(string.Format("UrlEncodeMode {0} is not supported", EncodeMode));
            }

            // Query starts out null and must be set before this runs.
            return func(Query.Select(QuerySelector).ToList());
        }

        /// <summary>
        /// Recomputed on every read, so a change to EncodeMode takes effect on the next query that
        /// is built.
        /// </summary>
        protected Func<KeyValuePair<string, string>, string> QuerySelector
        {
            get
            {
                Func<KeyValuePair<string, string>, string> func;
                switch (EncodeMode)
                {
                    case UrlEncodeMode.UrlEncoded:
                        func = CreateEncodedParameterFromPair;
                        break;
                    case UrlEncodeMode.EscapedUriString:
                        func = CreateEscapedParameterFromPair;
                        break;
                    case UrlEncodeMode.EscapedDataString:
                        func = CreateEscapedDataParameterFromPair;
                        break;
                    case UrlEncodeMode.None:
                        func = CreateUnencodedParameterFromPair;
                        break;
                    default:
                        throw new NotSupportedException(string.Format("UrlEncodeMode {0} is not supported", EncodeMode));
                }
                return func;
            }
        }

        protected string CreateEncodedQuery(System.Collections.Generic.IList<string> queryParams)
        {
            // Plain join: three pairs give a=1&b=2&c=3, and an empty list gives an empty string.
            return string.Join("&", queryParams);
        }

        protected string CreateUnencodedQuery(System.Collections.Generic.IList<string> queryParams)
        {
            // Produces the same joined text as CreateEncodedQuery, one item at a time; the Any
            // check keeps the do-while from running on an empty list.
            var stringBuilder = new StringBuilder();
            if (queryParams.Any())
            {
                int index = 0;
                do
                {
                    if (index != 0)
                    {
                        stringBuilder.Append('&');
                    }
                    stringBuilder.Append(queryParams[index]);
                    index++;
                } while (index < queryParams.Count);
            }
            return stringBuilder.ToString();
        }

        protected string CreateUnencodedParameterFromPair(KeyValuePair<string, string> p)
        {
            // The value goes in exactly as given, so a b&c stays a b&c and its ampersand keeps its
            // query meaning; a null value gives an empty right side.
            return p.Key + "=" + p.Value;
        }

        protected string CreateEncodedParameterFromPair(KeyValuePair<string, string> p)
        {
            // Form-style encoding: a b&c becomes a+b%26c, and a null value gives an empty right
            // side.
            return string.Format("{0}={1}", p.Key, HttpUtility.UrlEncode(p.Value));
        }

        protected string CreateEscapedParameterFromPair(KeyValuePair<string, string> p)
        {
            // Leaves reserved characters alone: a b&c becomes a%20b&c.
            return string.Format("{0}={1}", p.Key, Uri.EscapeUriString(p.Value));
        }

        protected string CreateEscapedDataParameterFromPair(KeyValuePair<string, string> p)
        {
            // Escapes every reserved character: a b&c becomes a%20b%26c, and a null value throws
            // ArgumentNullException.
            return string.Format("{0}={1}", p.Key, Uri.EscapeDataString(p.Value));
        }
    }
}
