/*
 * Declares an attribute that takes one string and keeps none of it.
 */
namespace Embedded
{
    using System;

    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }

}
