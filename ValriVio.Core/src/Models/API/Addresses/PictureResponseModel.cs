/*
 * Shapes the backend reply for person pictures. The inherited data list carries per-record flags
 * saying whether a picture exists, and a separate list carries the picture content.
 */
using System.Collections.Generic;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class PictureResponseModel : SeldenorBackendGenericResponseModel<PictureFlagModel>
	{
		/// <summary>
		/// This list is read from the "picture" key, apart from the inherited "data" list of flags,
		/// and both are keyed by record id.
		/// </summary>
		[JsonProperty("picture")]
		public IList<PictureBase64Model> Pictures { get; set; }
	}

    [Preserve(AllMembers = true)]
    public class PictureFlagModel
    {
        [JsonProperty("PICTURE1")]
        public bool Picture { get; set; }

        [JsonProperty("RECID")]
        public long RecordId { get; set; }
    }

	[Preserve(AllMembers = true)]
	public class PictureBase64Model
	{
        /// <summary>
        /// The JSON key is the same as in PictureFlagModel, but here the value is read as a string,
        /// not as a bool.
        /// </summary>
        [JsonProperty("PICTURE1")]
        public string Picture { get; set; }

        [JsonProperty("RECID")]
        public long RecordId { get; set; }
    }
}
