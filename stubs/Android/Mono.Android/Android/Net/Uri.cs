// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// android.net.Uri: kept as the string it was built from and taken apart as Android does (hierarchical
// URIs such as content://authority/path?query, opaque ones such as tel:123 or geo:0,0?q=...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.OS;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, IParcelable, IComparable
    {
        const string Unreserved = "_-!.~'()*";

        public static readonly Uri Empty = new StringUri(string.Empty);

        internal Uri()
        {
        }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
            {
                throw new Java.Lang.NullPointerException("uriString");
            }

            return new StringUri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null)
            {
                throw new Java.Lang.NullPointerException("file");
            }

            return new StringUri("file://" + EncodePath(file.AbsolutePath));
        }

        /// <summary>
        /// A null scheme or ssp is not rejected here, unlike Android, which throws
        /// NullPointerException; a null ssp simply adds nothing after the colon.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new StringUri(scheme + ":" + Encode(ssp) + (fragment == null ? string.Empty : "#" + Encode(fragment)));

        /// <summary>
        /// The segment is percent-encoded here, so "a/b" becomes "a%2Fb", and it is added to the
        /// end of the whole string, after any query or fragment; Android appends it as already
        /// encoded, and only to the path, through the builder.
        /// </summary>
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment)
        {
            var text = baseUri.ToString();
            return new StringUri(text.TrimEnd('/') + "/" + Encode(pathSegment));
        }

        public abstract string Scheme { get; }
        public abstract string SchemeSpecificPart { get; }
        public abstract string EncodedSchemeSpecificPart { get; }
        public abstract string Authority { get; }
        public abstract string EncodedAuthority { get; }
        public abstract string Host { get; }
        public abstract int Port { get; }
        public abstract string Path { get; }
        public abstract string EncodedPath { get; }
        public abstract string Query { get; }
        public abstract string EncodedQuery { get; }
        public abstract string Fragment { get; }
        public abstract string EncodedFragment { get; }
        public abstract IList<string> PathSegments { get; }
        public abstract string LastPathSegment { get; }
        public abstract bool IsHierarchical { get; }
        public bool IsOpaque => !IsHierarchical;
        public bool IsAbsolute => Scheme != null;
        public bool IsRelative => Scheme == null;

        /// <summary>
        /// An opaque URI gives null here, unlike Android, which throws
        /// UnsupportedOperationException; likewise QueryParameterNames gives an empty list for an
        /// opaque URI where Android throws.
        /// </summary>
        public string GetQueryParameter(string key)
        {
            var query = EncodedQuery;
            if (query == null)
            {
                return null;
            }

            foreach (var pair in query.Split('&'))
            {
                var index = pair.IndexOf('=');
                var name = Decode(index < 0 ? pair : pair.Substring(0, index));
                if (name == key)
                {
                    return index < 0 ? string.Empty : Decode(pair.Substring(index + 1).Replace('+', ' '));
                }
            }

            return null;
        }

        public IList<string> QueryParameterNames
        {
            get
            {
                var query = EncodedQuery;
                if (query == null)
                {
                    return new List<string>();
                }

                return query.Split('&').Select(p => Decode(p.Split('=')[0])).Distinct().ToList();
            }
        }

        /// <summary>
        /// On an opaque URI the builder keeps only the scheme and fragment, so tel:123 rebuilds as
        /// "tel:"; Android's builder keeps the scheme-specific part.
        /// </summary>
        public Builder BuildUpon() => new Builder(this);

        public int CompareTo(object obj) => string.CompareOrdinal(ToString(), obj?.ToString());

        public override bool Equals(object obj) => obj is Uri other && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();

        /// <summary>Percent-encodes everything but letters, digits and _-!.~'()* (as Uri.encode).</summary>
        public static string Encode(string s) => Encode(s, null);

        public static string Encode(string s, string allow)
        {
            if (s == null)
            {
                return null;
            }

            var builder = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s))
            {
                var c = (char)b;
                if (b < 0x80 && (char.IsLetterOrDigit(c) || Unreserved.IndexOf(c) >= 0 || (allow != null && allow.IndexOf(c) >= 0)))
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append('%').Append(b.ToString("X2"));
                }
            }

            return builder.ToString();
        }

        public static string Decode(string s)
        {
            if (s == null)
            {
                return null;
            }

            if (s.IndexOf('%') < 0)
            {
                return s;
            }

            var bytes = new List<byte>();
            var builder = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '%' && i + 2 < s.Length && IsHexDigit(s[i + 1]) && IsHexDigit(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                    continue;
                }

                if (bytes.Count > 0)
                {
                    builder.Append(Encoding.UTF8.GetString(bytes.ToArray()));
                    bytes.Clear();
                }

                builder.Append(s[i]);
            }

            if (bytes.Count > 0)
            {
                builder.Append(Encoding.UTF8.GetString(bytes.ToArray()));
            }

            return builder.ToString();
        }

        static bool IsHexDigit(char c) => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');

        internal static string EncodePath(string path) => Encode(path, "/");

        sealed class StringUri : Uri
        {
            readonly string _text;
            readonly string _scheme;
            readonly string _ssp;
            readonly string _fragment;
            readonly string _authority;
            readonly string _path;
            readonly string _query;
            readonly bool _hierarchical;

            public StringUri(string text)
            {
                _text = text;

                var rest = text;
                int hash = rest.IndexOf('#');
                if (hash >= 0)
                {
                    _fragment = rest.Substring(hash + 1);
                    rest = rest.Substring(0, hash);
                }

                int colon = rest.IndexOf(':');
                int firstSpecial = rest.IndexOfAny(new[] { '/', '?', '#' });
                // A colon counts as the scheme separator only if it is past index 0 and comes
                // before any '/', '?' or '#'; Android takes the first colon anywhere, so "a/b:c"
                // has scheme "a/b" there but no scheme here.
                if (colon > 0 && (firstSpecial < 0 || colon < firstSpecial))
                {
                    _scheme = rest.Substring(0, colon);
                    rest = rest.Substring(colon + 1);
                }

                _ssp = rest;
                _hierarchical = _scheme == null || rest.StartsWith("/", StringComparison.Ordinal);
                if (!_hierarchical)
                {
                    return;
                }

                int question = rest.IndexOf('?');
                if (question >= 0)
                {
                    _query = rest.Substring(question + 1);
                    rest = rest.Substring(0, question);
                }

                if (rest.StartsWith("//", StringComparison.Ordinal))
                {
                    int slash = rest.IndexOf('/', 2);
                    _authority = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
                    rest = slash < 0 ? string.Empty : rest.Substring(slash);
                }

                _path = rest;
            }

            public override string Scheme => _scheme;
            public override string SchemeSpecificPart => Decode(_ssp);
            public override string EncodedSchemeSpecificPart => _ssp;
            public override string Authority => Decode(_authority);
            public override string EncodedAuthority => _authority;

            public override string Host
            {
                get
                {
                    if (_authority == null)
                    {
                        return null;
                    }

                    var host = _authority;
                    int at = host.LastIndexOf('@');
                    if (at >= 0)
                    {
                        host = host.Substring(at + 1);
                    }

                    int colon = host.LastIndexOf(':');
                    if (colon >= 0 && !host.EndsWith("]", StringComparison.Ordinal))
                    {
                        host = host.Substring(0, colon);
                    }

                    return Decode(host);
                }
            }

            public override int Port
            {
                get
                {
                    if (_authority == null)
                    {
                        return -1;
                    }

                    int colon = _authority.LastIndexOf(':');
                    return colon >= 0 && int.TryParse(_authority.Substring(colon + 1), out var port) ? port : -1;
                }
            }

            public override string Path => _hierarchical ? Decode(_path) : null;
            public override string EncodedPath => _hierarchical ? _path : null;
            public override string Query => Decode(_query);
            public override string EncodedQuery => _query;
            public override string Fragment => Decode(_fragment);
            public override string EncodedFragment => _fragment;
            public override bool IsHierarchical => _hierarchical;

            public override IList<string> PathSegments =>
                _path == null ? new List<string>() : _path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Decode).ToList();

            public override string LastPathSegment => PathSegments.LastOrDefault();

            public override string ToString() => _text;
        }

        public sealed class Builder : Java.Lang.Object
        {
            string _scheme;
            string _authority;
            string _path = string.Empty;
            string _query;
            string _fragment;

            public Builder()
            {
            }

            internal Builder(Uri uri)
            {
                _scheme = uri.Scheme;
                _authority = uri.EncodedAuthority;
                _path = uri.EncodedPath ?? string.Empty;
                _query = uri.EncodedQuery;
                _fragment = uri.EncodedFragment;
            }

            public Builder Scheme(string scheme)
            {
                _scheme = scheme;
                return this;
            }

            public Builder Authority(string authority)
            {
                // '@' and ':' stay unencoded here, so "host:8080" keeps its colon; Android's
                // builder encodes them as %40 and %3A and leaves raw ones to encodedAuthority.
                _authority = Encode(authority, "@:");
                return this;
            }

            public Builder EncodedAuthority(string authority)
            {
                _authority = authority;
                return this;
            }

            public Builder Path(string path)
            {
                _path = EncodePath(path ?? string.Empty);
                return this;
            }

            public Builder EncodedPath(string path)
            {
                _path = path ?? string.Empty;
                return this;
            }

            public Builder AppendPath(string segment)
            {
                _path = (_path.EndsWith("/", StringComparison.Ordinal) ? _path : _path + "/") + Encode(segment);
                return this;
            }

            public Builder AppendEncodedPath(string segment)
            {
                _path = (_path.EndsWith("/", StringComparison.Ordinal) ? _path : _path + "/") + segment;
                return this;
            }

            public Builder AppendQueryParameter(string key, string value)
            {
                var pair = Encode(key) + "=" + Encode(value);
                _query = string.IsNullOrEmpty(_query) ? pair : _query + "&" + pair;
                return this;
            }

            public Builder Fragment(string fragment)
            {
                _fragment = Encode(fragment);
                return this;
            }

            public Uri Build()
            {
                var builder = new StringBuilder();
                if (_scheme != null)
                {
                    builder.Append(_scheme).Append(':');
                }

                if (_authority != null)
                {
                    builder.Append("//").Append(_authority);
                }

                if (_path.Length > 0 && _authority != null && !_path.StartsWith("/", StringComparison.Ordinal))
                {
                    builder.Append('/');
                }

                builder.Append(_path);
                if (_query != null)
                {
                    builder.Append('?').Append(_query);
                }

                if (_fragment != null)
                {
                    builder.Append('#').Append(_fragment);
                }

                return new StringUri(builder.ToString());
            }

            public override string ToString() => Build().ToString();
        }
    }
}
