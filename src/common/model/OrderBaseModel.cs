/*
 * Adds document columns to the base model, each mapped by ByTable to a database column name, and
 * computes display values from them. The computed properties, all marked IgnoreCopy, share one
 * precedence: a set ModifiedTime first, then RecordedTime differing from CreatedTime (the IsBd
 * test), then the DocumentType code.
 */
using System;
using System.Collections.Generic;
using BririRia.common.annotation;
using BririRia.common.byenum;

namespace BririRia.common.model
{
    public class OrderBaseModel : BaseModel
    {
        [ByTable(Column = "document_type")]
        public String DocumentType { get; set; }
        [ByTable(Column = "rejected_time")]
        public DateTime? RejectedTime { get; set; }
        [ByTable(Column = "rejected_user")]
        public String RejectedUser { get; set; }
        [ByTable(Column = "rejected_description")]
        public String RejectedDescription { get; set; }
        [ByTable(Column = "recorded_time")]
        public DateTime? RecordedTime { get; set; }
        [ByTable(Column = "modified_time")]
        public DateTime? ModifiedTime { get; set; }
        public String RejectedEmployeeName { get; set; }

        [IgnoreCopy]
        public string DocumentTypeText
        {
            get
            {
                // ModifiedTime wins over every other check, so a modified document shows this
                // label whatever its type or times.
                if (ModifiedTime != null)
                {
                    return "改";
                }
                else if (RecordedTime != null && CreatedTime != null && RecordedTime != CreatedTime)
                {
                    // Reached when both times exist and differ; HYJS and GSJS get one label and
                    // every other type the other.
                    if(DocumentType == "HYJS" || DocumentType == "GSJS")
                    {
                        return "期";
                    }
                    return ("补");
                }
                if (DocumentType == "XT" || DocumentType == "JT")
                {
                    return "退货";
                }
                else
                {
                    // Codes not handled above are looked up in DocumentTypeEnum; an unknown code
                    // makes the property return null rather than an empty string.
                    DocumentTypeEnum e = DocumentTypeEnum.FromCode(DocumentType);
                    if(e != null)
                    {
                        return e.Name;
                    }
                }
                return null;
            }
        }

        [IgnoreCopy]
        public string DocumentTypeTextForBd
        {
            get
            {
                // Only this differing-times case yields text, and only for HYJS, GSJS, ZC and SR;
                // ModifiedTime is not consulted, and everything else gives "".
                if (RecordedTime != null && CreatedTime != null && RecordedTime != CreatedTime)
                {
                    if (DocumentType == "HYJS" || DocumentType == "GSJS")
                    {
                        return "期";
                    }
                    else if(DocumentType == "ZC" || DocumentType == "SR")
                    {
                        return ("补");
                    }
                }
                return "";
            }
        }

        [IgnoreCopy]
        public string DocumentTypeColor
        {
            get
            {
                if (ModifiedTime != null)
                {
                    return "#BBFF0000";
                }
                else if (RecordedTime != null && CreatedTime != null && RecordedTime != CreatedTime)
                {
                    return "#AB57FA";
                }
                switch (DocumentType)
                {
                    case "XT":
                    case "JT":
                        return "#808080";
                    case "XS":
                    case "JH":
                    // XS and JH fall into default, so every code other than XT and JT, null
                    // included, gets the same orange.
                    default:
                        return "#FFA500";
                }

            }
        }

        [IgnoreCopy]
        public string RecordedTimeAsString
        {
            get
            {
                // A null RecordedTime formats as "0001-01-01 00:00:00".
                return RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        [IgnoreCopy]
        public bool IsBd
        {
            get
            {
                // Same test the text and colour properties above repeat inline; a null on either
                // side makes it false.
                return RecordedTime != null && CreatedTime != null && RecordedTime != CreatedTime;
            }
        }
    }
}
