/*
 * Fires spawned guns through ItemGun.Shoot, advances simulated time with Engine, and then counts
 * the rounds and flashes each gun recorded. The tests cover burst on and off, a pull in the middle
 * of a burst, a nearly empty battery, and flashes skipped only on the rifle. The last test rereads
 * the hold offset from a holddrop.txt file while DebugLog is on.
 */
using System.IO;
using BepInEx;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace M16A4.Tests
{
    public class FiringTests
    {
        /// <summary>
        /// Half a second of simulated time is enough for a whole burst to finish.
        /// </summary>
        static ItemGun PullOnce(string key = "Item M16A4")
        {
            ItemGun gun = Host.Spawn(key);
            gun.Shoot();
            Engine.Run(0.5f);
            return gun;
        }

        [Fact]
        public void A_pull_fires_a_three_round_burst_and_one_round_with_Burst_off()
        {
            Assert.Equal(3, PullOnce().roundsFired);
            Host.With(Plugin.Burst, false, () => Assert.Equal(1, PullOnce().roundsFired));
        }

        [Fact]
        public void A_pull_during_a_burst_starts_no_second_burst()
        {
            ItemGun gun = Host.Spawn();
            gun.Shoot();
            Engine.Frame();
            gun.Shoot();
            Engine.Run(0.5f);
            // One frame in, the burst is still running, and the second pull adds a single round: 3
            // + 1 = 4 rather than 6.
            Assert.Equal(4, gun.roundsFired);
        }

        [Fact]
        public void In_a_room_the_extra_rounds_go_over_the_RPC()
        {
            try
            {
                PhotonNetwork.CreateRoom("room");
                Assert.Equal(3, PullOnce().roundsFired);
            }
            finally
            {
                PhotonNetwork.LeaveRoom();
            }
        }

        [Fact]
        public void An_empty_battery_ends_the_burst()
        {
            ItemGun gun = Host.Spawn();
            // 3 is under the 3.3 batteryDrain the rifle is registered with, and the burst stops
            // after its first round.
            gun.GetComponent<ItemBattery>().batteryLife = 3f;
            gun.Shoot();
            Engine.Run(0.5f);
            Assert.Equal(1, gun.roundsFired);
        }

        [Fact]
        public void MuzzleFlash_off_skips_the_flashes_of_our_rifle_only()
        {
            Host.With(Plugin.MuzzleFlash, false, () =>
            {
                ItemGun rifle = PullOnce();
                Assert.Equal((3, 0), (rifle.roundsFired, rifle.flashesShown));
                ItemGun shotgun = PullOnce("Item Gun Shotgun");
                Assert.Equal((1, 1), (shotgun.roundsFired, shotgun.flashesShown));
            });
        }

        [Fact]
        public void The_hold_offset_follows_Drop_and_a_holddrop_file_within_its_range()
        {
            ItemGun gun = Host.Spawn();
            Assert.Equal(-0.2f, gun.grabVerticalOffset);
            string file = Path.Combine(Paths.PluginPath, "M16A4", "holddrop.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            try
            {
                Host.With(Plugin.DebugLog, true, () =>
                {
                    File.WriteAllText(file, "0.35");
                    Engine.Run(0.5f);
                    Assert.Equal(-0.35f, gun.grabVerticalOffset);
                    // 1.5 lies outside the accepted range, so the offset stays at -0.35.
                    File.WriteAllText(file, "1.5");
                    Engine.Run(0.5f);
                    Assert.Equal(-0.35f, gun.grabVerticalOffset);
                });
            }
            finally
            {
                File.Delete(file);
                // The holddrop value lives in the static HoldPose.Drop, so it is reset to 0.2, the
                // value behind the -0.2 offset, for the tests that follow.
                HoldPose.Drop = 0.2f;
            }
        }
    }
}
