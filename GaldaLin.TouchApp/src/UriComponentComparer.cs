/*
 * Lets Uri-keyed dictionaries and sets treat two URIs as equal when the chosen components,
 * rendered in the chosen format, give the same string. Parts outside those components, such as the
 * fragment, are ignored. Two ready-made instances cover full request URLs and scheme-plus-server
 * matching.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp
{
    public class UriComponentComparer : EqualityComparer<Uri>
    {

        public static readonly UriComponentComparer HttpRequestUrl = new UriComponentComparer(UriComponents.HttpRequestUrl);
        public static readonly UriComponentComparer SchemeAndServer = new UriComponentComparer(UriComponents.SchemeAndServer);

        public UriComponents Components { get; protected set; }

        public UriFormat Format { get; protected set; }


        public UriComponentComparer(UriComponents comp, UriFormat format)
        {
            Components = comp;
            Format = format;
        }


        public UriComponentComparer(UriComponents comp)
            : this(comp, UriFormat.Unescaped)
        {
        }


        public override bool Equals(Uri x, Uri y)
        {
            if (x == null)
            {
                return false;
            }

            if (y == null)
            {
                return false;
            }

            return x.GetComponents(Components, Format).Equals(y.GetComponents(Components, Format));
        }


        public override int GetHashCode(Uri obj)
        {
            // Hashes the same component string that Equals compares, so equal URIs land in the
            // same hash bucket.
            return obj.GetComponents(Components, Format).GetHashCode();
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so a subclass with the same settings is not equal
            // to a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            var rhs = obj as UriComponentComparer;
            if (rhs == null)
            {
                return false;
            }

            return (rhs.Components == Components) && (rhs.Format == Format);
        }


        public override int GetHashCode()
        {
            // Mixes in the type, as Equals compares it, so two equal comparers hash alike.
            return GetType().GetHashCode() ^ 13 * Components.GetHashCode() ^ 17 * Format.GetHashCode();
        }


        public override string ToString()
        {
            return string.Format("{0} Components:{1:G}; Format:{2:G};", GetType().Name, Components, Format);
        }

    }
}
