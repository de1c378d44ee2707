/*
 * A plain list of Parcel items, adding no members.
 */
using System.Collections.Generic;

namespace com.lordevan.Rows
{
    public class ParcelCollection : List<Parcel>
    {
    }
}
