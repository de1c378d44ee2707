/*
 * A plain list of ServiceType rows with no added members.
 */
using System.Collections.Generic;

namespace com.lordevan.Rows
{
    public class ServiceTypeCollection : List<ServiceType>
    {
    }
}
