/*
 * SQLite table row holding one device identifier as its primary key.
 */
using SQLite;

namespace SELRITRO.Droid.DAL
{
    public class Device
    {
        [PrimaryKey]
        public string Id { get; set; }
    }
}
