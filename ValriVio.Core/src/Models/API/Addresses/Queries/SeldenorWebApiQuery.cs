/*
 * Fixes a query's target to the WebAPIv2 service version, and the encode mode defaults to
 * URL-encoded unless one is passed.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses.Queries
{
	[Preserve(AllMembers = true)]
	public class SeldenorWebApiQuery : SeldenorQueryBase
	{
		public SeldenorWebApiQuery() : base(SeldenorWebServiceVersion.WebAPIv2, UrlEncodeMode.UrlEncoded)
		{
		}

		public SeldenorWebApiQuery(UrlEncodeMode encodeMode) : base(SeldenorWebServiceVersion.WebAPIv2, encodeMode)
		{
		}
	}
}
