/*
 * Holds query parameters as a string dictionary, together with the service version and URL encode
 * mode set at construction. From the entries it derives a content-based Guid, which is used to
 * match sub-queries with their responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses.Queries
{
	[Preserve(AllMembers = true)]
	public abstract class SeldenorQueryBase : Dictionary<string, string>
	{
		public UrlEncodeMode EncodeMode { get; }

		public SeldenorWebServiceVersion ServiceVersion { get; }

		protected SeldenorQueryBase(SeldenorWebServiceVersion serviceVersion, UrlEncodeMode encodeMode)
		{
			this.ServiceVersion = serviceVersion;
			this.EncodeMode = encodeMode;
		}

		/// <summary>
		/// The id is computed afresh on each read, so it reflects the current entries. Equal
		/// entries give equal ids whatever order they were added in.
		/// </summary>
		public Guid UniqueId
		{
			get
			{
				static void AddStringToHash(ICryptoTransform cryptoTransform, string textToHash)
				{
					var textBytes = Encoding.UTF8.GetBytes(textToHash);
					// Hashing ignores the output buffer, so the input array is reused for it. A
					// null value makes GetBytes throw, so values must not be null.
					cryptoTransform.TransformBlock(textBytes, 0, textBytes.Length, textBytes, 0);
				}

				using (var md5 = MD5.Create())
				{
					// The entries are sorted by key, which makes the hash independent of insertion
					// order.
					foreach (var item in this.OrderBy(next => next.Key))
					{
						AddStringToHash(md5, item.Key);
						AddStringToHash(md5, item.Value);
					}

					// The final empty block completes the hash so that md5.Hash can be read.
					md5.TransformFinalBlock(new byte[0], 0, 0);

					// An MD5 hash is 16 bytes, which is exactly the size a Guid is built from.
					return new Guid(md5.Hash);
				}
			}
		}
	}
}
