/*
 * Checks the pure rules beneath the jobs: length conversion through centimetres, button packet and
 * spec reply parsing, unit-change commands per protocol version and the trial counter kept in
 * isolated storage. Most tests call static helpers directly. Only the trial counter test builds a
 * Rig, because Rig empties the isolated store first.
 */
using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using CalleZo.DataTransferObjects;
using CalleZo.Enums;
using CalleZo.Helpers;
using CalleZo.Services;
using Xunit;

namespace CalleZo.Tests;

/// <summary>
/// The rules and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
    [Theory]
    [InlineData(LengthUnit.Millimeter, 0.1)]
    [InlineData(LengthUnit.Centimeter, 1.0)]
    [InlineData(LengthUnit.Inch, 2.54)]
    [InlineData(LengthUnit.Foot, 30.48)]
    public void LengthUnits_ConvertThroughCentimetres(LengthUnit unit, decimal centimetres)
    {
        // Each row gives the centimetres in one unit. For Inch, 1 in gives 2.54 cm and 2.54 cm
        // gives 1 in, with exact decimal equality.
        Assert.Equal(centimetres, LengthUnitConverter.Convert(1m, unit, LengthUnit.Centimeter));
        Assert.Equal(1m, LengthUnitConverter.Convert(centimetres, LengthUnit.Centimeter, unit));
    }

    [Fact]
    public void LengthUnits_NoneLeavesTheValueAndCannotBeASource()
    {
        // None as the target returns the value unchanged, but as the source it throws.
        Assert.Equal(12.34m, LengthUnitConverter.Convert(12.34m, LengthUnit.Inch, LengthUnit.None));
        Assert.Throws<ArgumentException>(() => LengthUnitConverter.Convert(1m, LengthUnit.None, LengthUnit.Inch));
    }

    [Theory]
    [InlineData("cm", LengthUnit.Centimeter)]
    [InlineData("mm", LengthUnit.Millimeter)]
    [InlineData("in", LengthUnit.Inch)]
    [InlineData("ft", LengthUnit.Foot)]
    public void ButtonPackets_GiveButtonMeasurementAndUnit(string symbol, LengthUnit unit)
    {
        // In a culture with a decimal comma, the device's point still reads as a decimal point.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // Fields are the packet type, a one-digit button code, the measurement and the unit
        // symbol; code 3 is the right arrow button.
        Assert.True(ButtonMessageParser.TryParseMessage(new[] { "B", "3", "1234.5", symbol }, out ButtonEventData data));
        Assert.Equal(DeviceButton.RightArrowButton, data.Button);
        Assert.Equal(1234.5m, data.Measurement);
        Assert.Equal(unit, data.LengthUnit);
    }

    [Fact]
    public void ButtonPackets_RefuseTwoDigitCodesAndUnknownUnits()
    {
        // A two-digit code gives false, but an unknown unit symbol throws instead of returning
        // false.
        Assert.False(ButtonMessageParser.TryParseMessage(new[] { "B", "12", "1.0", "cm" }, out _));
        Assert.Throws<ArgumentException>(() => ButtonMessageParser.TryParseMessage(new[] { "B", "1", "1.0", "yd" }, out _));
    }

    [Theory]
    [InlineData("4.0.1", SpecVersion.V4)]
    [InlineData("12.3.0", SpecVersion.V4)]
    [InlineData("3.9.9", SpecVersion.PreV4)]
    public void SpecReplies_GiveTheProtocolVersion(string version, SpecVersion expected)
    {
        // "12.3.0" gives V4, so the major part is compared as a number: as text, "12" would sort
        // before "4".
        Assert.Equal(expected, SpecMessageParser.GetSpecVersion(new[] { "SPEC", "1", version }));
    }

    [Fact]
    public void SpecReplies_WithoutAVersionMeanTheOldProtocol()
    {
        // A reply with no version field falls back to the old protocol.
        Assert.Equal(SpecVersion.PreV4, SpecMessageParser.GetSpecVersion(new[] { "E" }));
    }

    [Fact]
    public void UnitCommands_FollowTheSpecVersion()
    {
        // V4 sends "CHANGE unit <symbol> F" and older devices "SET <symbol> F", each ended by CR
        // LF.
        Assert.Equal("CHANGE unit cm F\r\n", CommandHelper.GetChangeUnitCommand(SpecVersion.V4, DeviceLengthUnit.Centimeter));
        Assert.Equal("CHANGE unit mm F\r\n", CommandHelper.GetChangeUnitCommand(SpecVersion.V4, DeviceLengthUnit.Millimeter));
        Assert.Equal("SET cm F\r\n", CommandHelper.GetChangeUnitCommand(SpecVersion.PreV4, DeviceLengthUnit.Centimeter));
        Assert.Equal("SET mm F\r\n", CommandHelper.GetChangeUnitCommand(SpecVersion.PreV4, DeviceLengthUnit.Millimeter));
        // An undefined unit value throws NotImplementedException.
        Assert.Throws<NotImplementedException>(() => CommandHelper.GetChangeUnitCommand(SpecVersion.V4, (DeviceLengthUnit)7));
    }

    [Fact]
    public void TrialCounter_StartsAtZeroAllowsTenTriesAndNoneForAnUnreadableCount()
    {
        using var rig = new Rig();
        IsolatedStorageFile store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
        var fileAccessor = new FileAccessor(store);

        // The Rig emptied the store, so the first check creates the counter file and leaves tries
        // available.
        Assert.True(new TrialCounter(fileAccessor).AnyTriesLeft());
        // The counter file's name is taken from the store, since it is the only file there.
        string counterFile = Assert.Single(store.GetFileNames());
        Assert.Equal("0", fileAccessor.Read(counterFile));

        fileAccessor.Save(counterFile, "9");
        // A count of 9 still allows a try and 10 does not, so tries remain only while the count is
        // below ten.
        Assert.True(new TrialCounter(fileAccessor).AnyTriesLeft());
        fileAccessor.Save(counterFile, "10");
        Assert.False(new TrialCounter(fileAccessor).AnyTriesLeft());
        fileAccessor.Save(counterFile, "not a number");
        // A count that cannot be read is treated as no tries left.
        Assert.False(new TrialCounter(fileAccessor).AnyTriesLeft());
    }
}
