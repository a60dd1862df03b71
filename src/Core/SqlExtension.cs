/*
 * Extension methods that read and write a property by name through reflection, and fill and run
 * database commands through shared helpers. Each parameter method builds its DbParameter with
 * DataAccessHelper.CreateParameter, adds it to the given collection or list, and returns it so the
 * caller can adjust it further. The DbCommand extensions pass the command to
 * LanbenexFWDataContext, either to execute it or to read an inserted id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Devart.Data.MySql;
using LANBENEX.Framework.Data.DataContext;
namespace LANBENEX.Framework.Core
{
    public static class SqlExtension
    {
        /// <summary>
        /// Single throws when no public property has that exact, case-sensitive name, or when more
        /// than one does.
        /// </summary>
        public static void SetPropertyValue(this object obj, string propertyName, object value)
        {
            obj.GetType().GetProperties().Single(pi => pi.Name == propertyName)
            .SetValue(obj, value, null);
        }

        /// <summary>
        /// Uses the same lookup as SetPropertyValue, and returns the value boxed as object.
        /// </summary>
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            return obj.GetType().GetProperties().Single(pi => pi.Name == propertyName)
            .GetValue(obj, null);
        }
        /// <summary>
        /// AddWithValue and the two-argument Add build and add the same parameter.
        /// </summary>
        public static DbParameter AddWithValue(this DbParameterCollection param, string parameterName, object value)
        {
            var p = DataAccessHelper.CreateParameter(parameterName, value);
            param.Add(p);
            return p;
        }
        public static DbParameter Add(this DbParameterCollection param, string parameterName, object value)
        {
            var p = DataAccessHelper.CreateParameter(parameterName, value);
            param.Add(p);
            return p;
        }
        public static DbParameter Add(this DbParameterCollection param, string parameterName, object value, ParameterDirection direction)
        {
            var p = DataAccessHelper.CreateParameter(parameterName, value, direction);
            param.Add(p);
            return p;
        }
        /// <summary>
        /// Because the argument is dynamic, the CreateParameter overload is chosen at run time from
        /// the object's actual type.
        /// </summary>
        public static DbParameter Add(this DbParameterCollection param, dynamic @object)
        {
            var p = DataAccessHelper.CreateParameter(@object);
            param.Add(p);
            return p;
        }
        public static DbParameter Add(this List<DbParameter> param, dynamic @object)
        {
            var p = DataAccessHelper.CreateParameter(@object);
            param.Add(p);
            return p;
        }

        public static DbParameter Add(this List<DbParameter> param, string parameterName, object value)
        {
            var p = DataAccessHelper.CreateParameter(parameterName, value);
            param.Add(p);
            return p;
        }
        public static long InsertId(this DbCommand parm)
        {
            return LanbenexFWDataContext.GetInsertId(parm);
        }
        public static long ExecuteNonQuery(this DbCommand parm, bool InsertId)
        {
            return LanbenexFWDataContext.ExecuteNonQuery(parm, InsertId);
        }
    }
}
