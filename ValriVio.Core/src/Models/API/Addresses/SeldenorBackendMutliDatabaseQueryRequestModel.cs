/*
 * Shapes a combined database request as a "Task" list. Each entry pairs an id with a request
 * string, and the id is echoed back in the matching response task.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class SeldenorBackendMutliDatabaseQueryRequestModel
	{
		[JsonProperty("Task")]
		public IList<SeldenorBackendTaskRequestModel> Requests { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class SeldenorBackendTaskRequestModel
	{
		[JsonProperty("ID")]
		public Guid Id { get; set; }

		[JsonProperty("REQUEST")]
		public string  Request { get; set; }
	}
}
