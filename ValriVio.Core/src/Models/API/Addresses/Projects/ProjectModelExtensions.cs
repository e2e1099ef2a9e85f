/*
 * Derives state, identity and display text for ProjectModel objects. The activity checks combine
 * the Exclude, IsDone and IsArchived flags. The display helpers build a name from the order number
 * and description, and an address block from street, zip code and place. The two status lookups
 * pick the first set status flag in a fixed order. They then find that property's title through
 * reflection, either in a FieldModel list or in an XML schema collection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Schema;
using MvvmCross;
using ValriVio.Core.Helpers;

namespace ValriVio.Core.Models.API.Addresses.Projects
{
    [Preserve(AllMembers = true)]
    public static class ProjectModelExtensions
    {
        public static bool IsActive(this ProjectModel self)
        {
            return !self.Exclude && !self.IsDone && !self.IsArchived;
        }

        /// <summary>
        /// Same as IsActive but also requires Leader, so every main-active project is active but
        /// not the other way round.
        /// </summary>
        public static bool IsMainActive(this ProjectModel self)
        {
            return !self.Exclude && !self.IsDone && !self.IsArchived && self.Leader;
        }

        /// <summary>
        /// Compares ProjectKey only; if either argument is null the result is false, even when both
        /// are null.
        /// </summary>
        public static bool IsProjectEqual(this ProjectModel self, ProjectModel that)
        {
            if (self == null || that == null)
            {
                return false;
            }

            return self.ProjectKey == that.ProjectKey;
        }

        /// <summary>
        /// With order number 42 and description "Roof" the result is "42 - Roof"; a null or empty
        /// description yields just "42".
        /// </summary>
        public static string GetDisplayedName(this ProjectModel self)
        {
            if (String.IsNullOrEmpty(self.ProjectDescription))
            {
                return self.OrderNumber.ToString();
            }
            else
            {
                return string.Format("{0} - {1}", self.OrderNumber, self.ProjectDescription);
            }
        }

        public static char GetCharacterGroup(this ProjectModel self)
        {
            // Falls back to '#' when the string helper yields null for the description.
            return self.ProjectDescription.GetCharacterGroup() ?? '#';
        }

        public static string GetDisplayedAddress(this ProjectModel self)
        {
            var builder = new StringBuilder();

            builder.Append(self.Street);
            // StringBuilder.Append of a null string adds nothing, so the newline is added only
            // when Street had text: "Main St 1", "12345", "Town" gives "Main St 1\n12345 Town",
            // and a null street gives "12345 Town".
            if (builder.Length > 0)
            {
                builder.Append('\n');
            }
            builder.Append(self.ZipCode);
            // A null ZipCode makes the comparison false, so Place is not preceded by a stray
            // space.
            if (self.ZipCode?.Length > 0)
            {
                builder.Append(' ');
            }
            builder.Append(self.Place);
            return builder.ToString();
        }

        public static bool IsValid(this ProjectModel self)
        {
            // IsDone and Exclude play no part here; a done project with name, official and
            // non-zero carrier number still counts as valid.
            return !self.IsArchived && !String.IsNullOrEmpty(self.ProjectName) && !String.IsNullOrEmpty(self.OfficialInCharge) && self.KCarrierNumber != 0;
        }

        public static string GetStatusValue(this ProjectModel self, IList<FieldModel> fields)
        {
            // Resolves the ProjectModel property by its name through reflection and looks up that
            // property's title in the given fields.
            string _GetStatusName(string propertyName)
            {
                return typeof(ProjectModel).GetProperty(propertyName).GetJsonFieldTitle(fields);
            }

            // The order of these checks sets precedence when several flags are true: archived wins
            // over done, done over in progress, and so on down to in specification; with no flag
            // set the result is null.
            if (self.IsArchived)
            {
                return _GetStatusName(nameof(self.IsArchived));
            }
            if (self.IsDone)
            {
                return _GetStatusName(nameof(self.IsDone));
            }
            if (self.IsInProgress)
            {
                return _GetStatusName(nameof(self.IsInProgress));
            }
            if (self.IsDenied)
            {
                return _GetStatusName(nameof(self.IsDenied));
            }
            if (self.IsOffered)
            {
                return _GetStatusName(nameof(self.IsOffered));
            }
            if (self.IsInSpecification)
            {
                return _GetStatusName(nameof(self.IsInSpecification));
            }
            return null;
        }

        public static string GetStatusValue(this ProjectModel self, XmlSchemaObjectCollection schema)
        {
            // Uses the same precedence as the FieldModel overload, but reads the title from the
            // XML schema instead.
            string _GetStatusName(string propertyName)
            {
                return typeof(ProjectModel).GetProperty(propertyName).GetXmlAttributeTitle(schema);
            }

            if (self.IsArchived)
            {
                return _GetStatusName(nameof(self.IsArchived));
            }
            if (self.IsDone)
            {
                return _GetStatusName(nameof(self.IsDone));
            }
            if (self.IsInProgress)
            {
                return _GetStatusName(nameof(self.IsInProgress));
            }
            if (self.IsDenied)
            {
                return _GetStatusName(nameof(self.IsDenied));
            }
            if (self.IsOffered)
            {
                return _GetStatusName(nameof(self.IsOffered));
            }
            if (self.IsInSpecification)
            {
                return _GetStatusName(nameof(self.IsInSpecification));
            }
            return null;
        }

        /// <summary>
        /// Works on a property name string; an unknown name makes GetProperty return null before
        /// the title lookup.
        /// </summary>
        public static string GetProjectDetailsFieldTitle(this string typeProperty, XmlSchemaObjectCollection schema)
        {
            return typeof(ProjectModel).GetProperty(typeProperty).GetXmlAttributeTitle(schema);
        }
    }
}
