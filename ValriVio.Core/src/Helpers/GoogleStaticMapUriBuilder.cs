using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MvvmCross;

namespace ValriVio.Core.Helpers
{
	/// <summary>
	/// Builds the URI of a Google Static Maps image from the values set on it. Unset values are
	/// left out of the query, so the service applies its own defaults for them.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class GoogleStaticMapUriBuilder
	{
		private const string BaseUri = "https://maps.googleapis.com/maps/api/staticmap";
		private readonly string _apiKey;

		public Size Size { get; set; }
		public Location Center { get; set; }
		public int Zoom { get; set; }
		public int Scale { get; set; }
		public string ImageFormat { get; set; }
		public string Language { get; set; }
		public Marker[] Markers { get; set; }

		public Uri Uri
		{
			get
			{
				var query = new List<string>();
				if (Center != null) query.Add("center=" + Center);
				if (Zoom > 0) query.Add("zoom=" + Zoom);
				if (!Size.IsEmpty) query.Add($"size={Size.Width}x{Size.Height}");
				if (Scale > 0) query.Add("scale=" + Scale);
				if (!string.IsNullOrEmpty(ImageFormat)) query.Add("format=" + Uri.EscapeDataString(ImageFormat.ToLowerInvariant()));
				if (!string.IsNullOrEmpty(Language)) query.Add("language=" + Uri.EscapeDataString(Language));
				if (Markers != null)
					query.AddRange(Markers.Where(m => m?.Location != null).Select(m => "markers=" + m));
				query.Add("key=" + Uri.EscapeDataString(_apiKey ?? string.Empty));
				return new Uri(BaseUri + "?" + string.Join("&", query));
			}
		}

		public GoogleStaticMapUriBuilder(string apiKey)
		{
			_apiKey = apiKey;
		}

		/// <summary>
		/// A place given as an address or as "latitude,longitude" text.
		/// </summary>
		[Preserve(AllMembers = true)]
		public class Location
		{
			public string Value { get; }

			public Location(string value)
			{
				Value = value ?? throw new ArgumentNullException(nameof(value));
			}

			public override string ToString() => Uri.EscapeDataString(Value.Replace(Environment.NewLine, ", ").Replace("\n", ", "));
		}

		[Preserve(AllMembers = true)]
		public class Marker
		{
			/// <summary>
			/// A colour name or a 24-bit "0xRRGGBB" value.
			/// </summary>
			public string Color { get; set; }
			public char Label { get; set; }
			public Location Location { get; set; }

			public override string ToString()
			{
				var styles = new List<string>();
				if (!string.IsNullOrEmpty(Color)) styles.Add("color:" + Color);
				if (char.IsLetterOrDigit(Label)) styles.Add("label:" + char.ToUpperInvariant(Label));
				styles.Add(Location.ToString());
				return string.Join(Uri.EscapeDataString("|"), styles);
			}
		}
	}
}
