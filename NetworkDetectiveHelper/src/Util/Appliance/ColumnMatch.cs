/*
 * Describes how a table and database column map to a UI column name and a value to match, with a
 * flag for whether the column is displayed. Two matches are equal when they agree on table,
 * database column and match value.
 */
using System;


namespace NetworkDetectiveHelper.Util.Appliance
{
    [Serializable]
    public class ColumnMatch
    {
        public string TableName { get; set; }
        public string DatabaseColumnName { get; set; }
        public string UIColumnName { get; set; }
        public string MatchValue { get; set; }
        public bool IsDisplayColumn { get; set; }

        public ColumnMatch()
        {
        }

        /// <summary>
        /// UIColumnName and IsDisplayColumn take no part in equality, so two matches differing only
        /// in them count as duplicates.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                // No == operator is defined for this class, so this is a reference check.
                if (this == obj)
                {
                    return true;
                }
                if (obj is ColumnMatch other)
                {
                    if (other.TableName == TableName && other.DatabaseColumnName == DatabaseColumnName && other.MatchValue == MatchValue)
                    {
                        return true;
                    }

                }
                return false;

            }
            catch
            {
                return false;
            }
        }
        public override int GetHashCode()
        {
            // Hashes the three values Equals compares, so equal matches hash alike.
            return (TableName, DatabaseColumnName, MatchValue).GetHashCode();
        }


    }
}
