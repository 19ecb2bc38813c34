/*
 * Bit flags for the Active Directory groupType attribute, combining a group's scope with the
 * security-group bit.
 */
using System;

namespace VelneRia.ADGroupManager
{
    [FlagsAttribute]
    public enum ADGroupType : uint
    {
        GlobalGroup = 2, //  0x00000002
        DomainLocalGroup = 4, //  0x00000004  
        UniversalGroup = 8, //  0x00000008  
        SecurityGroup = 2147483648 //  0x80000000
    }
}
