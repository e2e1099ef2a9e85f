/*
 * Fixes a query's target to the REST API service version, and the encode mode defaults to
 * URL-encoded unless one is passed.
 */
using System.Security.Cryptography;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses.Queries
{
	[Preserve(AllMembers = true)]
	public class SeldenorDatabaseQuery : SeldenorQueryBase
	{
		/// <summary>
		/// The parameterless form is the same as passing UrlEncodeMode.UrlEncoded.
		/// </summary>
		public SeldenorDatabaseQuery() : base(SeldenorWebServiceVersion.RestAPI, UrlEncodeMode.UrlEncoded)
		{
		}

		public SeldenorDatabaseQuery(UrlEncodeMode encodeMode) : base(SeldenorWebServiceVersion.RestAPI, encodeMode)
		{
		}
	}
}
