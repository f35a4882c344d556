using System;
using System.Collections.Generic;
using System.Linq;

using Sollemex.DXSound;
using Sollemex.DXSoundBase;
using Sollemex.Utils;
using Xunit;

namespace Sollemex.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void FindsTheDevicesAndBuildsOutputGroups()
        {
            Host.Join();
            List<DeviceAttrs> devices = SoundDXManager.DeviceAttrsListGet();

            Assert.Equal(new[] { "Windows Default Playback Device", "Stand-in Output 1", "Stand-in Output 2" },
                         devices.Select(d => d.LogicalName).ToArray());
            Assert.Equal(SoundDXManager.PRIMARY_DRIVER_GUID, devices[0].DriverGuid);
            Assert.Equal(new[] { 0, 1, 2 }, devices.Select(d => d.DeviceIndex).ToArray());
            Assert.Equal(new[] { 0, 0, 1 }, devices.Select(d => d.DeviceId).ToArray());
            // Every device has its own DriverGuid, which parses as a GUID, and its own Id2.
            Assert.Equal(3, devices.Select(d => Guid.Parse(d.DriverGuid)).Distinct().Count());
            Assert.Equal(3, devices.Select(d => d.Id2).Distinct().Count());

            List<OutputGroup> groups = SoundDXManager.outputGroups;
            // One group per device comes first, then All Devices, which holds 1 and 2 and leaves
            // out the primary device 0.
            Assert.Equal(new[] { "Output Group: Windows Default Playback Device", "Output Group: 1", "Output Group: 2", "Output Group: All Devices" },
                         groups.Select(g => g.Name).ToArray());
            Assert.Equal(new[] { 1, 2 }, groups[3].devices);
            Assert.Equal("1,2", groups[3].GetGroupDeviceIndexes());
            string view = SoundDXManager.OutputsAndDevicesView().ToString();
            // The view numbers the groups from 0, so All Devices is group 3.
            Assert.Contains("3 Output Group: All Devices", view);
            Assert.Contains("Contains 2 device(s).", view);
            // The primary device's system name differs from its logical name, Windows Default
            // Playback Device.
            Assert.Contains("System Name: Primary Sound Driver", view);

            NAudioManager.DevicesAcquireWaveIn();
            Assert.Equal(new[] { "Stand-in Input 1", "Stand-in Input 2" },
                         NAudioManager.deviceAttrsListWaveIn.Select(d => d.SystemName).ToArray());

            // Two devices of one product name take the endpoints' GUIDs in turn.
            List<DeviceAttrs> twins = new List<DeviceAttrs> { new DeviceAttrs(), new DeviceAttrs() };
            // The names on init are shorter than the endpoint name passed below, and the asserts
            // show that each one is still paired with an endpoint.
            List<string> namesOnInit = new List<string> { "Speakers (USB Audio", "Speakers (USB Audio" };
            NAudioManager.ReplaceWithFriendlyName("Speakers (USB Audio Device)", "{a}", twins, namesOnInit);
            NAudioManager.ReplaceWithFriendlyName("Speakers (USB Audio Device)", "{b}", twins, namesOnInit);
            Assert.Equal(new[] { "{a}", "{b}" }, twins.Select(d => d.DriverGuid).ToArray());
        }

        [Fact]
        public void AllDevicesGroupNeedsANonPrimaryDevice()
        {
            Host.Join();
            try
            {
                Environment.SetEnvironmentVariable("STANDIN_AUDIO_DEVICES", "0");
                NAudioManager.DevicesAcquire();
                SoundDXManager.DeviceAttrsListSet(NAudioManager.deviceAttrsList);
                Assert.Single(SoundDXManager.OutputGroupsGetNewList());

                // Three devices give four device groups plus All Devices, which lists 1 to 3.
                Environment.SetEnvironmentVariable("STANDIN_AUDIO_DEVICES", "3");
                NAudioManager.DevicesAcquire();
                SoundDXManager.DeviceAttrsListSet(NAudioManager.deviceAttrsList);
                List<OutputGroup> groups = SoundDXManager.OutputGroupsGetNewList();
                Assert.Equal(5, groups.Count);
                Assert.Equal(new[] { 1, 2, 3 }, groups[4].devices);
            }
            finally
            {
                // Unsetting the variable brings back the two default devices for the other tests.
                Environment.SetEnvironmentVariable("STANDIN_AUDIO_DEVICES", null);
            }
        }

        [Fact]
        public void UserValuesAndOrderAreRestoredByGuid()
        {
            Host.Join();
            List<DeviceAttrs> devices = SoundDXManager.DeviceAttrsListGet();
            devices[2].LogicalName = "Stage Left";
            devices[2].Volume = 500;
            // saved starts with GUIDs only; DeviceAttrsSaveUserValues fills in the current name
            // and volume, which the restore below needs.
            List<DeviceAttrs> saved = devices.Select(d => new DeviceAttrs { DriverGuid = d.DriverGuid }).ToList();
            SoundDXManager.DeviceAttrsSaveUserValues(saved);
            List<string> order = new List<string> { devices[2].DriverGuid, devices[1].DriverGuid };

            // The fresh Join rebuilds the devices with their default names, so the changed name
            // and volume can come back only from saved.
            Host.Join();
            // The GUIDs listed are placed first, in the order given, and the rest follow;
            // DeviceIndex is then renumbered 0, 1, 2.
            SoundDXManager.DeviceAttrsRestoreOrder(order);
            SoundDXManager.DeviceAttrsRestoreUserValues(saved);

            devices = SoundDXManager.DeviceAttrsListGet();
            // The manager and the buffer thread share one list object, so reordering is seen by
            // both.
            Assert.Same(devices, SoundBufferThread.deviceAttrsList);
            Assert.Equal(new[] { "Stage Left", "Stand-in Output 1", "Windows Default Playback Device" },
                         devices.Select(d => d.LogicalName).ToArray());
            Assert.Equal(new[] { 0, 1, 2 }, devices.Select(d => d.DeviceIndex).ToArray());
            // A Volume of 500 is 50 percent.
            Assert.Equal(50, devices[0].VolumeInPercent);

            // The primary device moves to the front, and the others keep their order.
            List<DeviceAttrs> primaryFirst = SoundDXManager.DeviceMovePrimaryToFirst(devices);
            Assert.Equal(new[] { "Windows Default Playback Device", "Stage Left", "Stand-in Output 1" },
                         primaryFirst.Select(d => d.LogicalName).ToArray());

            // Clearing brings back the system name as LogicalName and the full volume of 1000.
            SoundDXManager.DeviceClearUserValues(devices);
            Assert.Equal("Stand-in Output 2", devices[0].LogicalName);
            Assert.Equal(1000, devices[0].Volume);
        }

        [Fact]
        public void OnlyNewDevicesAreAddedAndMissingOnesAreReported()
        {
            Host.Join();
            List<DeviceAttrs> known = new List<DeviceAttrs> { SoundDXManager.DeviceAttrGet(1) };
            // Only the two devices not already in known are added, so device 1 is not listed
            // twice.
            SoundDXManager.DeviceAddNewDevsNotAlreadyInList(known, SoundDXManager.DeviceAttrsListGet());
            Assert.Equal(3, known.Count);
            // An index outside 0 to 2 gives null.
            Assert.Null(SoundDXManager.DeviceAttrGet(3));
            Assert.Null(SoundDXManager.DeviceAttrGet(-1));

            OutputGroup group = new OutputGroup { devices = new[] { 2, 7 } };
            // Each name ends with CRLF, and an index with no device gives a Device n Not found.
            // line.
            Assert.Equal("Stand-in Output 2\r\nDevice 7 Not found.\r\n", group.GetGroupDeviceNames());
            // There are groups 0 to 3, so 4 gives -1; there are devices 0 to 2, so 3 gives -1.
            Assert.Equal(-1, SoundDXManager.OutputGroupVerifyValidIndex(4));
            Assert.Equal(3, SoundDXManager.OutputGroupVerifyValidIndex(3));
            Assert.Equal(-1, NAudioManager.VerifyValidDevice(3));

            // A default group index of 4 names no group, so it is not valid.
            SoundDXManager.OutputGroupDefault = 4;
            Assert.False(SoundDXManager.IsOutputGroupDefaultValid);
            SoundDXManager.OutputGroupDefault = 0;
            Assert.True(SoundDXManager.IsOutputGroupDefaultValid);
        }
    }
}
