/*
 * One cell of an exported row; long values use ColumnValue2, shorter ones ColumnValue.
 */
using System;

namespace PellaRa.LineGene.Services.DataQuery
{
    public class SampleDataColumn
    {
        public Int32 ID { get; set; }
        public String ColumnName { get; set; }
        public String ColumnValue { get; set; }
        public String ColumnValue2 { get; set; }
    }
}
