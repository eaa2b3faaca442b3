/*
 * Identifies the hardware the app runs on by matching lowercased manufacturer and model strings to
 * an enum whose numeric ranges group vendors; the Is* checks only test those ranges. Manufacturer
 * and model start from MAUI DeviceInfo and are replaced by BIOS registry values when those hold
 * real text. After the first successful lookup, the manufacturer, model and device type are cached
 * in static fields, so later calls skip detection. Display names come from each enum value's
 * Description attribute, and the serial number is whatever SetDeviceSerialNo last stored.
 */
using Microsoft.Maui.Devices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Tools;

namespace Artemis.App.Helpers;

public static class DeviceInfoTool
{
    /// <summary>
    /// Null until detection finds a match. For a device that no branch recognises it stays null, so
    /// GetDeviceType reruns the whole lookup on every call and returns None.
    /// </summary>
    static AndroidDevices? deviceType;
    static string serialNo;
    /// <summary>
    /// Filled together by EnsureWindowsDeviceInfo; a non-null winManufacturer marks both fields as
    /// loaded.
    /// </summary>
    static string winManufacturer;
    static string winModel;

    //ANDROID device testing
    public static bool IsiMin()
    {
        var deviceType = GetDeviceType();
        // Covers 201–299, which holds iMinD1 through iMinD4. None (0) passes none of the range
        // checks in this class.
        return (int)deviceType > 200 && (int)deviceType < 300;
    }
    public static bool IsSunmi()
    {
        var deviceType = GetDeviceType();
        // The lower bound is inclusive, so SunmiUnknow (100) also counts as this vendor.
        return (int)deviceType >= 100 && (int)deviceType < 200;
    }
    public static bool IsIngenico()
    {
        var deviceType = GetDeviceType();
        // Covers 540–559, which holds IngenicoUnknow and IngenicoDX8000.
        return (int)deviceType > 539 && (int)deviceType < 560;
    }
    public static bool IsPax()
    {
        GetDeviceManufacturer().ToLower();
        // The result is the same as IsTeya: the 500–509 block holding PaxUnknow through PaxA80.
        return IsTeya();
    }
    public static bool IsTeya()
    {
        var deviceType = GetDeviceType();
        return (int)deviceType > 499 && (int)deviceType < 510;
    }
    public static bool IsFiscalPro()
    {
        var deviceType = GetDeviceType();
        // Covers 301–349, the block from LandiA8 to SprdN92. FeitianF20 at 401 falls in no range,
        // so every Is* check is false for it.
        return (int)deviceType > 300 && (int)deviceType < 350;
    }

    /// <summary>
    /// Gets device name together with the OS version, or without it when noAndroidVersion is set.
    /// </summary>
    public static string GetDeviceName(bool noAndroidVersion = false)
    {
        // For example, a type described as "X" on OS version "13" yields "X, Android 13".
        return noAndroidVersion ? GetDeviceNameFromKnowType() : $"{GetDeviceNameFromKnowType()}, {GetDeviceAndroidVersion()}";
    }
    public static string GetDeviceNameFromKnowType()
    {
        // When no description comes back, this falls back to the raw MAUI DeviceInfo manufacturer
        // and model, not the BIOS-derived values that EnsureWindowsDeviceInfo prefers.
        return GetDeviceType().GetAttribute<DescriptionAttribute>(null)?.Description ?? $"{DeviceInfo.Manufacturer} {DeviceInfo.Model}";
    }
    public static string GetDeviceNameFromKnowTypeDesc()
    {
        var man = $" {DeviceInfo.Manufacturer} {DeviceInfo.Model}";
        var desc = GetDeviceType().GetAttribute(new DescriptionAttribute())?.Description;

        // Builds the description, or the literal "Any" when there is none, followed by a space,
        // the manufacturer and the model. For example, description "X" gives "X <manufacturer>
        // <model>".
        return desc is not null && !string.IsNullOrEmpty(desc)
                    ? $"{desc}{man}"
                    : $"Any{man}";
    }
    public static string GetDeviceAndroidVersion()
    {
        return $"Android {DeviceInfo.VersionString}";
    }
    public static AndroidDevices GetDeviceType()
    {
        // Cache hit: once a value has been assigned, detection does not run again for the rest of
        // the process.
        if (deviceType is not null)
            return deviceType.Value;

        // Both strings are lowercased, so every comparison below is case-insensitive as long as
        // the literals stay lowercase.
        var manu = GetDeviceManufacturer().ToLower();
        var model = GetDeviceModel().ToLower();
        //sunmi
        if (manu == "sunmi")
        {
            // A manufacturer match alone already assigns a value, so unknown models from this
            // maker are still cached. The later exact model checks overwrite it, and because their
            // literals differ, at most one of them applies.
            deviceType = AndroidDevices.SunmiUnknow;
            if (model == "p2-eu")
                deviceType = AndroidDevices.SunmiP2EU;
            if (model == "p2-smartpad")
                deviceType = AndroidDevices.SunmiP2SMARTPAD;
            if (model == "p3_mix_std")
                deviceType = AndroidDevices.SunmiP3MIXSTD;
            if ((model == "p3hd")||(model == "p3h"))
                deviceType = AndroidDevices.SunmiP3HD;
            if (model == "p3")
                deviceType = AndroidDevices.SunmiP3;
            if (model == "d3")
                deviceType = AndroidDevices.SunmiD3;
            if ((model == "d3 mini")||(model == "d3_mini"))
                deviceType = AndroidDevices.SunmiD3MINI;
        }
        //iMin (Swan1, Falcon1, D4)
        else if (manu == "neostra")
        {
            if(model == "swan 1")
                deviceType = AndroidDevices.iMinSwan1;
            if(model == "i22t01")
                deviceType = AndroidDevices.iMinFalcon1;
            if(model == "d4")
                deviceType = AndroidDevices.iMinD4;
        }
        //TOUCH MIXED
        else if (manu.StartsWith("imin"))
        {
            if (model == "d1")
                deviceType = AndroidDevices.iMinD1;
            if (model == "m2-max")
                deviceType = AndroidDevices.iMinM2Max;
            if ((model == "i24d02") || 
                (model == "d4"))
                deviceType = AndroidDevices.iMinD4;

        }
        //LANDI
        else if (manu == "landi")
        {
            if (model.StartsWith("apos a8"))
                deviceType = AndroidDevices.LandiA8; 
        }
        //XGD
        else if (manu == "xgd")
        {
            if (model.StartsWith("n5"))
                deviceType = AndroidDevices.XgdN5;
        }
        //SPRD
        else if (manu == "sprd")
        {
            if (model.StartsWith("n86"))
                deviceType = AndroidDevices.SprdN86;
            if (model.StartsWith("n92"))
                deviceType = AndroidDevices.SprdN92; 
        }
        //NEXGO
        else if (manu == "nexgo")
        {
            // This branch maps to the same enum values as the sprd branch, so both manufacturer
            // strings give identical types.
            if (model.StartsWith("n92"))
                deviceType = AndroidDevices.SprdN92;
            if (model.StartsWith("n86"))
                deviceType = AndroidDevices.SprdN86; 
        }       
        //qualcomm
        else if (manu == "qualcomm")
        {
            if (model.StartsWith("f20"))
                deviceType = AndroidDevices.FeitianF20; 
        }
        //PAX or LEPHONE format of A80
        else if (manu == "pax" || manu == "lephone")
        {
            deviceType = AndroidDevices.PaxUnknow;
            // The longer prefix is tested first because models matching it also match the shorter
            // prefix in the next test, which would otherwise claim them.
            if (model.StartsWith("a920pro"))
                deviceType = AndroidDevices.PaxA920Pro;
            else
            if (model.StartsWith("a920"))
                deviceType = AndroidDevices.PaxA920;
            else
            if (model.StartsWith("a80"))
                deviceType = AndroidDevices.PaxA80;
        }
        //INGENICO
        else if (manu == "ingenico")
        {
            deviceType = AndroidDevices.IngenicoUnknow;
            if (model.StartsWith("dx8000"))
                deviceType = AndroidDevices.IngenicoDX8000;              
        }

        // Returns None (0) when no branch set a value.
        return deviceType.GetValueOrDefault();
    }
    public static string GetDeviceSerialNo()
    {
        if (serialNo is not null)
            return serialNo;

        // Empty until SetDeviceSerialNo stores a value; storing null brings back this empty
        // result.
        return string.Empty;
    }
    public static void SetDeviceSerialNo(string serialNumber)
    {
        serialNo = serialNumber; 
    }
    /// <summary>
    /// Gets the manufacturer of the current device.
    /// </summary>
    public static string GetDeviceManufacturer()
    {
        // Loading is shared with GetDeviceModel, so the first call to either method fills both
        // cached values.
        EnsureWindowsDeviceInfo();
        return winManufacturer;
    }

    /// <summary>
    /// Gets the model of the current device.
    /// </summary>
    public static string GetDeviceModel()
    {
        EnsureWindowsDeviceInfo();
        return winModel;
    }

    static void EnsureWindowsDeviceInfo()
    {
        // If DeviceInfo.Manufacturer was null and no BIOS manufacturer was usable, the field stays
        // null and the lookup repeats on the next call.
        if (winManufacturer is not null)
            return;

        // The MAUI values are the defaults, kept whenever the registry read fails or returns
        // placeholder text.
        var manufacturer = DeviceInfo.Manufacturer;
        var model = DeviceInfo.Model;

        try
        {
            using var key = Microsoft.Win32.Registry.LocalMachine
                .OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");

            if (key is not null)
            {
                string biosManufacturer = key.GetValue("SystemManufacturer") as string;
                string biosModel = key.GetValue("SystemProductName") as string;

                // When the system product name is missing or a placeholder, the baseboard product
                // is tried instead. The board manufacturer replaces the system one only when the
                // board model is usable and the board manufacturer is filled too. For example,
                // SystemProductName "To be filled by O.E.M." with BaseBoardProduct "ABC-1" yields
                // model "ABC-1".
                if (!IsSmbiosValueFilled(biosModel))
                {
                    string boardManufacturer = key.GetValue("BaseBoardManufacturer") as string;
                    string boardModel = key.GetValue("BaseBoardProduct") as string;

                    if (IsSmbiosValueFilled(boardModel))
                    {
                        if (IsSmbiosValueFilled(boardManufacturer))
                            biosManufacturer = boardManufacturer;

                        biosModel = boardModel;
                    }
                }

                // Values are trimmed after validation (which trims its own copy), so surrounding
                // spaces never reach the cache.
                if (IsSmbiosValueFilled(biosManufacturer))
                    manufacturer = biosManufacturer.Trim();

                if (IsSmbiosValueFilled(biosModel))
                    model = biosModel.Trim();
            }
        }
        catch
        {
        }

        // Any exception from the registry access is swallowed above, in which case the MAUI values
        // are what gets stored.
        winManufacturer = manufacturer;
        winModel = model;
    }

    static bool IsSmbiosValueFilled(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;

        // Compares the trimmed value, case-insensitively, against known firmware placeholder
        // strings. For example, " Default String " counts as not filled.
        var normalized = value.Trim().ToLowerInvariant();
        if (normalized is "system product name"
            or "system manufacturer"
            or "to be filled by o.e.m."
            or "default string"
            or "none"
            or "n/a")
            return false;

        return true;
    }
    /// <summary>
    /// The Is* range checks compare these numeric values, so a new member must sit inside its
    /// vendor's block. Its Description text is what the name methods display.
    /// </summary>
    public enum AndroidDevices
    {
        None = 0,
        #region SUNMI
        [Description("Sunmi Unknow")]
        SunmiUnknow = 100,
        [Description("Sunmi P2")]
        SunmiP2EU = 101,
        [Description("Sunmi P2 Smartpad")]
        SunmiP2SMARTPAD = 102,
        [Description("Sunmi P3 Mix std")]
        SunmiP3MIXSTD = 103,
        [Description("Sunmi P3")]
        SunmiP3 = 104,
        [Description("Sunmi P3 HD")]
        SunmiP3HD = 105,
        [Description("Sunmi D3")]
        SunmiD3 = 108,
        [Description("Sunmi D3 Mini")]
        SunmiD3MINI = 109,
        #endregion SUNMI
        #region iMin
        [Description("iMin D1")]
        iMinD1 = 201,
        [Description("iMin Falcon 1")]
        iMinFalcon1 = 202,
        [Description("iMin Swan 1")]
        iMinSwan1 = 203,
        [Description("iMin M2 Max")]
        iMinM2Max = 204,
        [Description("iMin D4")]
        iMinD4 = 205,
        #endregion iMin        
        #region Landi Fiskal
        [Description("FiskalPro A8")]
        LandiA8 = 301,
        [Description("FiskalPro N5")]
        XgdN5 = 302,
        [Description("FiskalPro N86")]
        SprdN86 = 303,
        [Description("FiskalPro N3")]
        xxxN3 = 304,
        [Description("FiskalPro N92")]
        SprdN92 = 306,
        #endregion Landi Fiskal
        #region QUALCOMM
        [Description("Feitian F20")]
        FeitianF20 = 401,
        #endregion QUALCOMM
        #region PAX
        [Description("Pax Unknow")]
        PaxUnknow = 500,
        [Description("A920Pro")]
        PaxA920Pro = 501,
        [Description("A920")]
        PaxA920 = 502,
        [Description("A80")]
        PaxA80 = 503,
        #endregion PAX
        #region INGENICO
        [Description("Ingenico Unknow")]
        IngenicoUnknow = 540,
        [Description("Ingenico DX8000")]
        IngenicoDX8000 = 541,
        #endregion INGENICO
    }
}
