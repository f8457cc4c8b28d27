// Stand-in for the SQLiteNetExtensions package, which is not served here: [OneToMany] marks a
// child list, which sqlite-net leaves out of the table (it is an Ignore) and
// GetAllWithChildrenAsync fills.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : IgnoreAttribute
    {
    }
}
