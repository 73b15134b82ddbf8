using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

//
// ВАЖНО: ИЗМЕНЕНИЯ НУЖНО ДЕЛАТЬ В ИСХОДНИКЕ ! В ПРОЕКТЕ НЕ МЕНЯТЬ !
// ВАЖНО: ИЗМЕНЕНИЯ НУЖНО ДЕЛАТЬ В ИСХОДНИКЕ ! В ПРОЕКТЕ НЕ МЕНЯТЬ !
// ВАЖНО: ИЗМЕНЕНИЯ НУЖНО ДЕЛАТЬ В ИСХОДНИКЕ ! В ПРОЕКТЕ НЕ МЕНЯТЬ !
// ВАЖНО: ИЗМЕНЕНИЯ НУЖНО ДЕЛАТЬ В ИСХОДНИКЕ ! В ПРОЕКТЕ НЕ МЕНЯТЬ !
//

namespace WindowsInstaller
{
    [ComImport]
    [Guid("000C109D-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Database
    {
        [DispId(3)]   // Carefull not changed 
        [return: MarshalAs(UnmanagedType.Interface)]
        View OpenView([In, MarshalAs(UnmanagedType.BStr)] string Sql);
    }

    #region Installer interface

    /// <summary>
    /// https://docs.microsoft.com/en-us/windows/win32/msi/-install-object
    /// </summary>
    [ComImport]
    [Guid("000C1090-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Installer
    {

#pragma warning disable 0108

        /// <summary>
        /// Calls go through IDispatch by these IDs, not by name or slot order, so a wrong ID
        /// invokes another member. OpenMode is passed as a VARIANT, so it can carry either a number
        /// or a string.
        /// </summary>
        [DispId(4)]   // Carefull not changed 
        [return: MarshalAs(UnmanagedType.Interface)]
        Database OpenDatabase(
            [In, MarshalAs(UnmanagedType.BStr)] string DatabasePath,
            [In, MarshalAs(UnmanagedType.Struct)] object OpenMode);


        /// <summary>
        /// The getter repeats the ID because the accessor is what gets dispatched.
        /// </summary>
        [DispId(18)]  // Carefull not changed 
        [IndexerName("ProductInfo")]
        string this[
            [In, MarshalAs(UnmanagedType.BStr)] string Product,
            [In, MarshalAs(UnmanagedType.BStr)] string Attribute
            ]
        { [return: MarshalAs(UnmanagedType.BStr)] [DispId(18)] get; }



        [DispId(35)]  // Carefull not changed 
        StringList Products
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(35)]
            get;
        }

#pragma warning restore 0108
    }

    #endregion

    #region Record interface
    [ComImport]
    [Guid("000C1093-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Record
    {
        [DispId(1)]  // Carefull not changed 
        [IndexerName("StringData")]
        string this[
            [In] int Field]
        {
            // Get and set share ID 1 because they are one property, indexed by field number.
            [DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(1)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }

        /// <summary>
        /// ID 0 is the default-value dispatch ID.
        /// </summary>
        [DispId(0)]   // Carefull not changed 
        int FieldCount
        {
            [DispId(0)] get;
        }

    }
    #endregion

    #region StringList interface

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("Item")]
    [Guid("000C1095-0000-0000-C000-000000000046")]
    public interface StringList : System.Collections.IEnumerable
    {
        /// <summary>
        /// Dispatch ID -4 is the standard new-enum ID; the marshaler turns the returned
        /// IEnumVARIANT into an IEnumerator so foreach over the list works.
        /// </summary>
        [DispId(-4)]  // Carefull not changed 
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
    #endregion

    #region View interface
    [ComImport]
    [Guid("000C109C-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface View
    {


        /// <summary>
        /// Leaving Params out passes null, meaning no parameter record.
        /// </summary>
        [DispId(1)]  // Carefull not changed 
        void Execute(
            [In, MarshalAs(UnmanagedType.Interface)]
        Record Params = null);


        /// <summary>
        /// Returns null once no rows remain, which ends a fetch loop.
        /// </summary>
        [DispId(2)]  // Carefull not changed 
        [return: MarshalAs(UnmanagedType.Interface)]
        Record Fetch();

    }

    #endregion
}
