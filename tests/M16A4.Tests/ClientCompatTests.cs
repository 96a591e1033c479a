/*
 * Checks how the plug-in holds the rifle back while this side is master of a room and a remote
 * player lacks an "M16A4" custom property: the shop rebuild leaves it out, the spawn gives null,
 * and a timed sweep removes loose copies. Turning the setting off or losing master status lets the
 * rifle through again. Each test leaves the room in a finally block, so later tests start offline.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace M16A4.Tests
{
    public class ClientCompatTests
    {
        /// <summary>
        /// Reruns the shop's item selection first, so the answer reflects the room's current
        /// players rather than an earlier rebuild.
        /// </summary>
        static bool InShop()
        {
            Host.Shop.GetAllItemsFromStatsManager();
            return Host.Shop.potentialItems.Contains(Host.Rifle);
        }

        /// <summary>
        /// Touching Host.Plugin runs Host's static setup, so the plug-in exists before the room;
        /// bob joins with no properties, as a player without the mod would.
        /// </summary>
        static Photon.Realtime.Player RoomWithBob()
        {
            Assert.NotNull(Host.Plugin);
            PhotonNetwork.CreateRoom("room");
            return PhotonNetwork.JoinRemotePlayer("bob", new Hashtable());
        }

        [Fact]
        public void A_player_without_the_mod_keeps_the_rifle_out_of_the_shop_and_its_spawn()
        {
            try
            {
                var bob = RoomWithBob();
                Assert.False(InShop());
                Assert.Null(Host.Spawn());
                Assert.Contains(Host.Stats.itemDictionary["Item Gun Shotgun"], Host.Shop.potentialItems);
                Assert.NotNull(Host.Spawn("Item Gun Shotgun"));

                bob.CustomProperties["M16A4"] = "0.1.3";
                Assert.True(InShop());
                Assert.NotNull(Host.Spawn());
            }
            finally
            {
                PhotonNetwork.LeaveRoom();
            }
        }

        [Fact]
        public void The_sweep_destroys_unheld_copies_keeps_held_ones_and_the_prefab_and_notices_once()
        {
            // Both copies are spawned before bob joins, since with him in the room the spawn is
            // refused.
            ItemGun loose = Host.Spawn(), held = Host.Spawn();
            held.GetComponent<PhysGrabObject>().grabbed = true;
            var console = Console.Out;
            var output = new StringWriter();
            try
            {
                RoomWithBob();
                Console.SetOut(output);
                Engine.Run(3f);
            }
            finally
            {
                Console.SetOut(console);
                PhotonNetwork.LeaveRoom();
            }
            Assert.True(loose == null);
            Assert.False(held == null);
            Assert.False(Host.Rifle.prefab.Prefab == null);
            Assert.Single(Regex.Matches(output.ToString(), "does not have this mod"));
            Assert.Equal("0.1.3", PhotonNetwork.LocalPlayer.CustomProperties["M16A4"]);
            UnityEngine.Object.Destroy(held.gameObject);
        }

        [Fact]
        public void Nothing_is_held_back_with_the_setting_off_or_when_not_the_master()
        {
            try
            {
                var bob = RoomWithBob();
                Host.With(Plugin.BlockWhenClientMissing, false, () => Assert.True(InShop()));
                PhotonNetwork.SetMasterClient(bob);
                Assert.True(InShop());
                Assert.NotNull(Host.Spawn());
            }
            finally
            {
                PhotonNetwork.LeaveRoom();
            }
        }
    }
}
