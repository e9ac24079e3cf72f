/*
 * Holds the text and routing fields of one admin message, all defaulting to empty strings; Clone
 * makes a shallow member-wise copy, reachable only through an ICloneable reference.
 */
using System;

namespace NetworkDetectiveInspector
{
    public class AdminMsg: ICloneable
    {

        object ICloneable.Clone()
        {
            return this.MemberwiseClone();
        }

        public String details = "";
        public String src = "";
        public String msg = "";
        public String taskId = "";
        public String siteName = "";
        public String accountId = "";
    }
}
