/*
 * Names sixteen end conditions in Gt and Lt pairs for Pm temperature, zone A to D temperatures, Pm
 * pressure, Tc and Rpm.
 */
using System;
using System.Runtime.Serialization;


namespace Torrozo.UI.RecipeEditor.Core
{
    /// <summary>
    /// Data-contract serializers write each member by its name, so renaming one changes the stored
    /// form.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum EndByCondition
    {

        [EnumMember]
        PmTempGt,

        [EnumMember]
        PmTempLt,

        [EnumMember]
        AZoneTempGt,

        [EnumMember]
        AZoneTempLt,

        [EnumMember]
        BZoneTempGt,

        [EnumMember]
        BZoneTempLt,

        [EnumMember]
        CZoneTempGt,

        [EnumMember]
        CZoneTempLt,

        [EnumMember]
        DZoneTempGt,

        [EnumMember]
        DZoneTempLt,

        [EnumMember]
        PmPresGt,

        [EnumMember]
        PmPresLt,

        [EnumMember]
        TcGt,

        [EnumMember]
        TcLt,

        [EnumMember]
        RpmGt,

        [EnumMember]
        RpmLt
    }

}
