/*
 * Models a retail initiative as a list of sections, each holding typed items (document links,
 * report snapshots, objectives), and turns that tree into XML and back. Saving runs from
 * GetRetailInitiativeXml through the section and item writers down to each item subclass's ToXml,
 * which chooses the element name. Loading runs the other way: the element name of each item picks
 * which subclass constructor parses it. Cloning copies the section and item lists so the copy can
 * be edited without changing the original. Objective items can also be read straight from XML
 * without building the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace sollevik.PricingLogic
{
    public class RetailInitiative
    {
        /// <summary>
        /// MemberwiseClone alone would leave the copy sharing the original's Sections list. Giving
        /// it a new list of cloned sections lets sections be added, removed or edited on either
        /// object without affecting the other.
        /// </summary>
        public RetailInitiative GetClone()
        {
            var c = (RetailInitiative)this.MemberwiseClone();
            c.Sections = new List<RetailInitiativeSection>();
            c.Sections.AddRange(this.Sections.Select(section => section.GetClone()));
            return c;            
        }


        public int RetailInitiativeNid { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ThruDate { get; set; }
        public string CustomersXml { get; set; }
        public string Description { get; set; }
        public bool ReadyToDeploy { get; set; }

        public List<RetailInitiativeSection> Sections { get; set; }

        public string RetailInitiativeXML { get; set; }

        public XElement GetRetailInitiativeXml()
        {
            // Sections are written in Sequence order, not list order, so reordering the list by
            // itself changes nothing in the output.
            return RetailInitiativeSection.GetXmlFromSections(this.Sections);
        }

        public void LoadRetailInitiativeXml(XElement sectionsXml)
        {
            // Clearing first makes loading a replacement, not an append. The parse is lazy and
            // runs inside AddRange, so if a section fails to parse, Sections keeps only the
            // sections added before the failure.
            this.Sections.Clear();
            this.Sections.AddRange(RetailInitiativeSection.LoadSectionsFromXml(sectionsXml));
        }

        /// <summary>
        /// A lazy iterator, so Sections is read when the result is enumerated, not when this method
        /// is called. Among the item classes here, only ObjectiveItem reports the Objective type,
        /// so the cast succeeds for each of them.
        /// </summary>
        public IEnumerable<ObjectiveItem> ExistingObjectiveItems()
        {
            foreach (var section in Sections)
            {
                foreach (var item in section.Items)
                {
                    if (item.Type == eRetailInitiativeType.Objective)
                    {
                        yield return item as ObjectiveItem;
                    }
                }
            }
        }

        /// <summary>
        /// Static shortcut that reads objective items from a Sections element without creating a
        /// RetailInitiative or its other items.
        /// </summary>
        public static IEnumerable<ObjectiveItem> GetObjectiveItems(XElement sectionsXml)
        {
            return RetailInitiativeSection.GetObjectiveItems(sectionsXml);
        }

        /// <summary>
        /// Sections starts as an empty list so that loading, writing and enumerating work without
        /// null checks.
        /// </summary>
        public RetailInitiative(int retailInitiativeNid)
        {
            this.RetailInitiativeNid = retailInitiativeNid;
            this.Sections = new List<RetailInitiativeSection>();
        }

        public class RetailInitiativeSection
        {
            public RetailInitiativeSection GetClone()
            {
                var c = (RetailInitiativeSection)this.MemberwiseClone();
                c.Items = new List<RetailInitiativeItem>();
                c.Items.AddRange(this.Items.Select(item => item.GetClone()));
                return c;
            }
            
            /// <summary>
            /// OrderBy is stable, so sections with the same Sequence keep their list order. An
            /// empty input produces an empty Sections element.
            /// </summary>
            public static XElement GetXmlFromSections(IEnumerable<RetailInitiativeSection> sections)
            {
                var root = new XElement(XmlTags.Sections);
                foreach (var section in sections.OrderBy(section => section.Sequence))
                {
                    root.Add(section.ToXml());
                }
                return root;
            }

            private XElement ToXml()
            {
                // The XAttribute constructor throws on a null value, so a null Description is
                // written as an empty string, as items do.
                var section = new XElement(XmlTags.Section,
                    new XAttribute(XmlTags.Description, this.Description ?? string.Empty),
                    new XAttribute(XmlTags.Sequence, this.Sequence),
                    RetailInitiativeItem.GetXmlFromItems(this.Items));

                return section;
            }

            /// <summary>
            /// Only direct Section children are read. The result is lazy, so each enumeration
            /// parses again and yields new objects.
            /// </summary>
            public static IEnumerable<RetailInitiativeSection> LoadSectionsFromXml(XElement sectionsXml)
            {
                return sectionsXml.Elements(XmlTags.Section).Select(FromXml);
            }

            /// <summary>
            /// A missing Description attribute becomes null, while a missing Sequence makes the int
            /// cast throw. ToList parses the items right away, so errors in them show up while this
            /// section is being built.
            /// </summary>
            private static RetailInitiativeSection FromXml(XElement sectionXml)
            {
                var section = new RetailInitiativeSection()
                {
                    Description = (string)sectionXml.Attribute(XmlTags.Description),
                    Sequence = (int)sectionXml.Attribute(XmlTags.Sequence),
                    Items = RetailInitiativeItem.LoadItemsFromXml(sectionXml).ToList(),
                };
                return section;
            }

            public static IEnumerable<ObjectiveItem> GetObjectiveItems(XElement sectionsXml)
            {
                // Flattens the objective items of every section in document order, not Sequence
                // order.
                return sectionsXml.Elements(XmlTags.Section).SelectMany(RetailInitiativeItem.GetObjectiveItems);
            }

            static class XmlTags
            {
                public static readonly XName Sections = XName.Get("Sections");
                public static readonly XName Section = XName.Get("Section");
                public static readonly XName Description = XName.Get("Description");
                public static readonly XName Sequence = XName.Get("Sequence");               
            }

            public string Description { get; set; }
            public int Sequence { get; set; }         
            public List<RetailInitiativeItem> Items { get; set; }

            /// <summary>
            /// Items starts empty so a new section can be written or cloned at once. FromXml
            /// replaces this list with the parsed one.
            /// </summary>
            public RetailInitiativeSection()
            {
                this.Items = new List<RetailInitiativeItem>();
            }
        }

        /// <summary>
        /// Each subclass supplies its Type and its own ToXml element. Its XML constructor goes
        /// through the base constructor to read the shared Sequence and Description attributes.
        /// </summary>
        public abstract class RetailInitiativeItem
        {
            public abstract eRetailInitiativeType Type { get; }
            protected abstract XElement ToXml();

            public int Sequence { get; set; }
            public string Description { get; set; }

            protected RetailInitiativeItem() { }
            /// <summary>
            /// Sequence is required, and the int cast throws if it is absent. Description becomes
            /// null when absent.
            /// </summary>
            protected RetailInitiativeItem(XElement itemXml)
            {
                this.Sequence = (int)itemXml.Attribute(XmlTags.Sequence);
                this.Description = (string)itemXml.Attribute(XmlTags.Description);
            }

            /// <summary>
            /// Same ordering rule as for sections: items are sorted by Sequence, and ties keep
            /// their list order.
            /// </summary>
            public static XElement GetXmlFromItems(IEnumerable<RetailInitiativeItem> items)
            {
                var root = new XElement(XmlTags.Items);
                foreach (var item in items.OrderBy(item => item.Sequence))
                {
                    root.Add(item.ToXml());
                }
                return root;
            }

            /// <summary>
            /// A shallow copy is enough because every item property shown is a value type, a
            /// nullable value type or a string. The copy keeps the runtime subclass.
            /// </summary>
            public RetailInitiativeItem GetClone()
            {
                return (RetailInitiativeItem)this.MemberwiseClone();
            }

            /// <summary>
            /// SetAttributeValue removes an attribute when given null, so a null Description is
            /// written as an empty string to keep the attribute present. After a round trip it
            /// reads back as "" rather than null.
            /// </summary>
            protected void AddBaseXml(XElement itemXml)
            {
                itemXml.SetAttributeValue(XmlTags.Sequence, this.Sequence);
                itemXml.SetAttributeValue(XmlTags.Description, this.Description ?? string.Empty);
            }
 
            public static IEnumerable<RetailInitiativeItem> LoadItemsFromXml(XElement sectionXml)
            {
                // Expects an Items child. Element returns null without one, which makes the call
                // fail. Every child of Items is taken whatever its name, so unknown elements reach
                // FromXml.
                return sectionXml.Element(XmlTags.Items).Elements().Select(FromXml);
            }

            private static RetailInitiativeItem FromXml(XElement itemXml)
            {
                RetailInitiativeItem item;
                // Dispatches on the element name that each subclass's ToXml writes, so a new item
                // type needs a new branch here as well as its own tag.
                if (itemXml.Name == XmlTags.DocumentItem)
                {
                    item = new DocumentItem(itemXml);
                }
                else if (itemXml.Name == XmlTags.IonItem)
                {
                    item = new IonItem(itemXml);
                }
                else if (itemXml.Name == XmlTags.ObjectiveItem)
                {
                    item = new ObjectiveItem(itemXml);
                }
                else
                {
                    // Because loading is lazy, this throws when the sequence is enumerated, for
                    // example inside the section's ToList.
                    throw new Exception("Unrecognized item XML element: " + itemXml.Name);
                }
                return item;
            }

            /// <summary>
            /// Only ObjectiveItem elements are taken, and other item types are skipped without
            /// error, unlike LoadItemsFromXml, which throws on unknown names.
            /// </summary>
            public static IEnumerable<ObjectiveItem> GetObjectiveItems(XElement sectionXml)
            {
                return sectionXml.Element(XmlTags.Items).Elements(XmlTags.ObjectiveItem)
                    .Select(objectiveItemXml => new ObjectiveItem(objectiveItemXml));
            }
            /// <summary>
            /// Some attribute names differ from the property names: IonDxFormatNid writes
            /// "DxFormatNid", and ObjectiveSqlDescription writes "SqlDescription".
            /// </summary>
            protected static class XmlTags
            {
                public static readonly XName Items = XName.Get("Items");
                public static readonly XName Sequence = XName.Get("Sequence");
                public static readonly XName Description = XName.Get("Description");
                public static readonly XName DocumentItem = XName.Get("DocumentItem");
                public static readonly XName DocumentURL = XName.Get("DocumentURL");
                public static readonly XName IonItem = XName.Get("IonItem");
                public static readonly XName IonLayoutNid = XName.Get("IonLayoutNid");
                public static readonly XName IonDxFormatNid = XName.Get("DxFormatNid");
                public static readonly XName ObjectiveItem = XName.Get("ObjectiveItem");
                public static readonly XName ObjectiveTypeNid = XName.Get("ObjectiveTypeNid");
                public static readonly XName ObjectiveSupNid = XName.Get("ObjectiveSupNid");
                public static readonly XName ObjectiveStartDate = XName.Get("ObjectiveStartDate");
                public static readonly XName ObjectiveDueByDate = XName.Get("ObjectiveDueByDate");
                public static readonly XName ObjectiveSqlDescription = XName.Get("SqlDescription");
            }
        }

        /// <summary>
        /// Arbitrary document in resource manager
        /// </summary>
        public class DocumentItem : RetailInitiativeItem
        {
            public override eRetailInitiativeType Type { get { return eRetailInitiativeType.DocumentLink; } }
            public string DocumentURL { get; set; }

            public DocumentItem() { }
            public DocumentItem(XElement itemXml) : base(itemXml)
            {
                // An absent DocumentURL reads as null. On write, SetAttributeValue leaves out a
                // null value, so null round-trips as a missing attribute.
                this.DocumentURL = (string)itemXml.Attribute(XmlTags.DocumentURL);
            }
            protected override XElement ToXml()
            {
                var itemXml = new XElement(XmlTags.DocumentItem);
                base.AddBaseXml(itemXml);
                itemXml.SetAttributeValue(XmlTags.DocumentURL, this.DocumentURL);
                return itemXml;
            }
        }

        /// <summary>
        /// Snapshot of data in ION
        /// </summary>
        public class IonItem : RetailInitiativeItem
        {
            public override eRetailInitiativeType Type { get { return eRetailInitiativeType.IonReport; } }
            public int IonLayoutNid { get; set; }
            public int DxFormatNid { get; set; }

            public IonItem() { }
            public IonItem(XElement itemXml) : base(itemXml)
            {
                // Both ids are required, and the int casts throw if either attribute is missing.
                this.IonLayoutNid = (int)itemXml.Attribute(XmlTags.IonLayoutNid);
                this.DxFormatNid = (int)itemXml.Attribute(XmlTags.IonDxFormatNid);
            }
            protected override XElement ToXml()
            {
                var itemXml = new XElement(XmlTags.IonItem);
                base.AddBaseXml(itemXml);
                itemXml.SetAttributeValue(XmlTags.IonLayoutNid, this.IonLayoutNid);
                itemXml.SetAttributeValue(XmlTags.IonDxFormatNid, this.DxFormatNid);
                return itemXml;
            }
        }

        /// <summary>
        /// LCR Objective
        /// </summary>
        public class ObjectiveItem : RetailInitiativeItem
        {
            public override eRetailInitiativeType Type { get { return eRetailInitiativeType.Objective; } }
            public int? ObjectiveTypeNid { get; set; }
            public int? SupNid { get; set; }
            public ShortDate? StartDate { get; set; }
            public ShortDate DueByDate { get; set; }
            public string SqlDescription { get; set; }

            public ObjectiveItem() { }
            public ObjectiveItem(XElement itemXml) : base(itemXml)
            {
                // The nullable casts give null for a missing attribute, so only DueByDate,
                // together with the base Sequence, must be present.
                this.ObjectiveTypeNid = (int?)itemXml.Attribute(XmlTags.ObjectiveTypeNid);
                this.SupNid = (int?)itemXml.Attribute(XmlTags.ObjectiveSupNid);
                // XAttribute converts only to DateTime, so each date is read as DateTime first and
                // then converted to ShortDate. A missing StartDate stays null, while a missing
                // DueByDate makes the cast throw.
                this.StartDate = (ShortDate?)(DateTime?)itemXml.Attribute(XmlTags.ObjectiveStartDate);
                this.DueByDate = (ShortDate)(DateTime)itemXml.Attribute(XmlTags.ObjectiveDueByDate);
                this.SqlDescription = (string)itemXml.Attribute(XmlTags.ObjectiveSqlDescription);
            }
            protected override XElement ToXml()
            {
                var itemXml = new XElement(XmlTags.ObjectiveItem);
                base.AddBaseXml(itemXml);
                // Passing a null nullable int removes the attribute, which the constructor reads
                // back as null.
                itemXml.SetAttributeValue(XmlTags.ObjectiveTypeNid, ObjectiveTypeNid);
                itemXml.SetAttributeValue(XmlTags.ObjectiveSupNid, SupNid);
                // A null StartDate leaves the attribute out. Dates are written with the pattern
                // yyyy-MM-dd so that the DateTime conversion can parse them when loading.
                itemXml.SetAttributeValue(XmlTags.ObjectiveStartDate, StartDate.HasValue ? StartDate.Value.ToString("yyyy-MM-dd") : null);
                itemXml.SetAttributeValue(XmlTags.ObjectiveDueByDate, this.DueByDate.ToString("yyyy-MM-dd"));
                itemXml.SetAttributeValue(XmlTags.ObjectiveSqlDescription, this.SqlDescription);
                return itemXml;
            }
        }
    }
}
