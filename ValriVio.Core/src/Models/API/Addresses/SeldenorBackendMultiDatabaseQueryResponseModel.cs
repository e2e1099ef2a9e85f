/*
 * Models the reply to a combined database query as an array of task results, each with an id and a
 * raw JSON response. The overall error check looks into every task. Lookup helpers find a task's
 * result by the UniqueId of the item query that produced it.
 */
using System;
using System.Linq;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class SeldenorBackendMultiDatabaseQueryResponseModel : SeldenorBackendResponseModel
	{
		[JsonProperty("TASK")]
		public SeldenorBackendTaskResponseModel[] Responses { get; set; }

		/// <summary>
		/// The reply counts as failed if it has its own error, if the TASK array is missing, or if
		/// any task's response, read as a backend response, has an error.
		/// </summary>
		[JsonIgnore]
		public override bool HasError => 
			base.HasError || Responses == null ||
				Responses.Select(next => next.As<SeldenorBackendResponseModel>()).Any(next => next.HasError);
	}

	[Preserve(AllMembers = true)]
	public class SeldenorBackendTaskResponseModel
	{
		[JsonProperty("ID")]
		public Guid Id { get; set; }

		[JsonProperty("RESPONSE")]
		public JObject ResponseStr { get; set; }

		/// <summary>
		/// The raw JSON is converted again on each call, so callers should keep the result rather
		/// than call As repeatedly.
		/// </summary>
		public T As<T>() => ResponseStr.ToObject<T>();
	}

	[Preserve(AllMembers = true)]
	public static class SeldenorBackendMultiDatabaseQueryResponseModelExtensions
	{
		public static SeldenorBackendTaskResponseModel For(this SeldenorBackendMultiDatabaseQueryResponseModel self, Queries.SeldenorDatabaseMultiItemQuery query)
		{
			// A null query gives a null result, the same as a query with no matching task.
			if (query == null) return null;

			return self.For(query.UniqueId);
		}

		/// <summary>
		/// The match relies on the server echoing the request's ID. The first matching task wins,
		/// and no match gives null.
		/// </summary>
		public static SeldenorBackendTaskResponseModel For(this SeldenorBackendMultiDatabaseQueryResponseModel self, Guid queryId) =>
			self.Responses.FirstOrDefault(next => next.Id == queryId);
	}
}
