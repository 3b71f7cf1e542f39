using System;
using System.Collections;
using System.Collections.Generic;

namespace Welririx.Core.Data
{
    /// <summary>One part of a select, where or order-by list.</summary>
    public interface IDOperative
    {
    }

    /// <summary>A product family and table that a common id starts from.</summary>
    public struct ProductFamilyAndTable
    {
        public string sProductFamily;
        public string sTable;
    }

    /// <summary>
    /// A column named by its common id within a product family: "Comp.Column", or "Comp.Fk.Column" through the
    /// components that foreign keys name; with an operator and value when it is a condition.
    /// </summary>
    public class IDOperativeByCommonID : IDOperative
    {
        public IDOperativeByCommonID(string family, string commonId) : this(family, commonId, ComparisonOperator.EqualTo, null) { }
        public IDOperativeByCommonID(string family, string commonId, object value) : this(family, commonId, ComparisonOperator.EqualTo, value) { }

        public IDOperativeByCommonID(string family, string commonId, ComparisonOperator op, object value)
        {
            Family = family;
            QualifiedCommonID = commonId;
            Operator = op;
            Value = value;
        }

        public string Family { get; private set; }
        public string QualifiedCommonID { get; private set; }
        public ComparisonOperator Operator { get; set; }
        public object Value { get; set; }
        public OrderByDirection Direction { get; set; }

        public ProductFamilyAndTable[] ProductFamilyAndTableArray
        {
            get
            {
                int dot = QualifiedCommonID.IndexOf('.');
                return new[] { new ProductFamilyAndTable { sProductFamily = Family, sTable = dot < 0 ? QualifiedCommonID : QualifiedCommonID.Substring(0, dot) } };
            }
        }
    }

    /// <summary>A nested list: joined to what comes before by <see cref="Outer"/>, its parts by <see cref="Inner"/>.</summary>
    public class IDOpNestCollection : IDOperative
    {
        public IDOpNestCollection(DBOperativeCollection operatives, Concatinator outer, Concatinator inner)
        {
            Operatives = operatives;
            Outer = outer;
            Inner = inner;
        }

        public DBOperativeCollection Operatives { get; private set; }
        public Concatinator Outer { get; private set; }
        public Concatinator Inner { get; private set; }
    }

    /// <summary>SQL text put into the where clause as it is ("AND (...)").</summary>
    public class IDOpFreeForm : IDOperative
    {
        public IDOpFreeForm(string sql) { Sql = sql; }
        public string Sql { get; private set; }
    }

    public class DBOperativeCollection : List<IDOperative>
    {
    }
}
