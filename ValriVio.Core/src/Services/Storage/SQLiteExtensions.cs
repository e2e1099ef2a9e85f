using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using SQLite;

namespace ValriVio.Core.Services.Storage
{
    [MvvmCross.Preserve(AllMembers = true)]
    public static class SQLiteExtensions
    {
        public static string GetTableName<T>()
        {
            return GetTableName(typeof(T));
        }

        public static string GetTableName(this Type self)
        {
            // The first Table attribute found supplies the name; otherwise the short type name,
            // such as ApiCacheModel, is used.
            if (self.GetCustomAttributes(typeof(TableAttribute), inherit: true).FirstOrDefault() is TableAttribute tableAttribute)
                return tableAttribute.Name;

            return self.Name;
        }

        public static Task SetVersionAsync(this SQLiteAsyncConnection self, int version)
        {
            return self.ExecuteAsync($"PRAGMA user_version = {version};");
        }

        public static Task<int> GetVersionAsync(this SQLiteAsyncConnection self)
        {
            return self.ExecuteScalarAsync<int>("PRAGMA user_version;");
        }

        public static string GetColumnName(this PropertyInfo self)
        {
            if (self.GetCustomAttributes(typeof(ColumnAttribute), inherit: true).FirstOrDefault() is ColumnAttribute columnAttribute)
                return columnAttribute.Name;

            return self.Name;
        }
    }
}
