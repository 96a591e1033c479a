/*
 * Assembles one rifle-shaped mesh by placing boxes and cylinders at fixed offsets along a
 * Z-forward axis and merging them into a single MeshBuilder. Each part is built centred at the
 * origin in its own fresh builder. It is optionally rotated about that centre, translated into
 * place and merged, so later transforms never move parts already merged. Every part carries one of
 * seven material ids, and BuildMesh turns the merged buffer into a Unity mesh with one submesh per
 * id. The Colors, Metallic, Smoothness and MaterialNames arrays are indexed by those same ids, so
 * their entries must keep id order and count.
 */
using UnityEngine;

namespace M16A4
{
    /// <summary>
    /// Constructs the M16A4 rifle mesh from primitives.
    ///
    ///     The receiver / rail / barrel assembly is pieced together from boxes
    /// and cylinders, each with hard edges. Small edge chamfers are emitted
    /// as thin strips. Each part carries a material id that selects the
    /// submesh it is rendered in.
    ///
    /// Coordinates ( Z forward, X right, Y up):
    ///   muzzle at +0.52, butt at -0.52.
    /// </summary>
    internal static class M16Builder
    {
        // material ids (each maps to one submesh)
        public const int MatBlack   = 0;   // polymer / furniture
        public const int MatAlu     = 1;   // aluminium receiver + rail
        public const int MatSteel   = 2;   // blued barrel / steel
        public const int MatBright  = 3;   // polished metal
        public const int MatVoid    = 4;   // recesses and bore
        public const int MatMark    = 5;   // orange mark
        public const int MatLens    = 6;   // optic lenses
        /// <summary>
        /// Passed to MeshBuilder.Build as the submesh count; ids at or above it would be clamped
        /// into the last submesh, and each per-material array below holds exactly this many
        /// entries.
        /// </summary>
        public const int MaterialCount = 7;

        // barrel axis height
        private const float BarrelY = 0.022f;

        // monolithic upper receiver geometry
        private const float RecvZ   = -0.148f;
        private const float RecvW   = 0.056f;   // width  (X)
        private const float RecvH   = 0.076f;   // height (Y)
        private const float RecvD   = 0.225f;   // depth  (Z)
        /// <summary>
        /// The receiver box is centred at Y 0 with height 0.076, so its top face is at 0.038, which
        /// equals BarrelY + 0.016; the top rail placed at RecvTop therefore sits flush on the
        /// receiver.
        /// </summary>
        private const float RecvTop = BarrelY + 0.016f;

        // handguard geometry
        private const float HgZ       = 0.130f;
        /// <summary>
        /// Centred on HgZ, the handguard spans Z -0.0325 to 0.2925.
        /// </summary>
        private const float HgD       = 0.325f;
        /// <summary>
        /// The rail body is 0.008 tall, so RailTop (0.046) is its top surface; the carry handle and
        /// second gas tube use it as their reference height.
        /// </summary>
        private const float RailTop   = RecvTop + 0.008f;

        /// <summary>
        /// The box is built in a separate builder so Translate moves only this part; translating
        /// the shared target would shift every part already merged.
        /// </summary>
        private static void AddBox(MeshBuilder target, Vector3 size, float chamfer, int mat, Vector3 pos)
        {
            var b = new MeshBuilder();
            b.AddBox(size, chamfer, mat);
            b.Translate(pos);
            target.Merge(b);
        }

        /// <summary>
        /// Rotation comes before translation so the box turns about its own centre; in the reverse
        /// order it would swing around the world origin.
        /// </summary>
        private static void AddBoxRot(MeshBuilder target, Vector3 size, float chamfer, int mat,
                                      Vector3 pos, float deg, Vector3 axis)
        {
            var b = new MeshBuilder();
            b.AddBox(size, chamfer, mat);
            b.Rotate(deg, axis);
            b.Translate(pos);
            target.Merge(b);
        }

        /// <summary>
        /// side and cap are the material ids for the mantle and the end caps. The optional rotation
        /// runs only when both angle and axis are given, after AddCylinder has laid the cylinder on
        /// its axis and before translation, so it turns about the part's centre.
        /// </summary>
        private static void AddCyl(MeshBuilder target, int side, int cap,
                                   float r0, float r1, float len, int seg,
                                   Vector3 pos, char axis, float rotDeg = 0f,
                                   Vector3? rotAxis = null)
        {
            var b = new MeshBuilder();
            b.AddCylinder(r0, r1, len, seg, side, cap, axis);
            if (rotDeg != 0f && rotAxis != null) b.Rotate(rotDeg, rotAxis.Value);
            b.Translate(pos);
            target.Merge(b);
        }

        // Picatinny rail: raised body with ladder slots cut along its length
        private static void AddPicatinny(MeshBuilder target, float z0, float z1, float yBase)
        {
            // The body is centred at yBase + 0.004 with height 0.008, so its underside rests
            // exactly on yBase.
            float len = z1 - z0;
            AddBox(target, new Vector3(0.021f, 0.008f, len), 0.002f, MatAlu,
                   new Vector3(0f, yBase + 0.004f, (z0 + z1) * 0.5f));
            // One cross bar per 0.016 of length, at least one. For the top rail (z0 -0.2525, z1
            // 0.29) len is 0.5425, giving n = 33 with the last bar at Z 0.2675.
            int n = Mathf.Max(1, (int)(len / 0.016f));
            for (int i = 0; i < n; i++)
            {
                float cz = z0 + 0.008f + i * 0.016f;
                // Stops bars within 0.006 of the front end. For a 0.01-long rail n is forced to 1,
                // but cz = z0 + 0.008 already exceeds z1 - 0.006, so no bar is placed.
                if (cz > z1 - 0.006f) break;
                // Bars span yBase + 0.007 to yBase + 0.011, standing 0.003 above the body top and
                // 0.0005 wider on each side.
                AddBox(target, new Vector3(0.022f, 0.004f, 0.008f), 0.001f, MatAlu,
                       new Vector3(0f, yBase + 0.009f, cz));
            }
        }

        /// <summary>
        /// Returns the merged builder rather than a mesh, so callers can still transform or merge
        /// it before Build.
        /// </summary>
        public static MeshBuilder Compose()
        {
            var b = new MeshBuilder();

            // barrel
            AddCyl(b, MatSteel, MatSteel, 0.0125f, 0.0125f, 0.34f, 12,
                   new Vector3(0f, BarrelY, 0.160f), 'z');

            // The barrel sections chain along Z: the main tube covers -0.01 to 0.33, this thinner
            // one 0.3075 to 0.4825, and the section at 0.492 reaches 0.521, where the crown ring
            // caps the front.
            AddCyl(b, MatSteel, MatSteel, 0.0106f, 0.0102f, 0.175f, 12,
                   new Vector3(0f, BarrelY, 0.395f), 'z');
            AddCyl(b, MatSteel, MatSteel, 0.0126f, 0.0126f, 0.006f, 12,
                   new Vector3(0f, BarrelY, 0.330f), 'z');
            AddCyl(b, MatSteel, MatSteel, 0.0152f, 0.0144f, 0.058f, 12,
                   new Vector3(0f, BarrelY, 0.492f), 'z');

            // muzzle crown + bore mark + prongs
            AddCyl(b, MatSteel, MatSteel, 0.0162f, 0.0162f, 0.007f, 12,
                   new Vector3(0f, BarrelY, 0.521f), 'z');
            // Four void slots at -45, 45, 135 and 225 degrees about Z, each rotated about its own
            // centre before moving onto the barrel at Z 0.482.
            for (int i = 0; i < 4; i++)
            {
                AddBoxRot(b, new Vector3(0.020f, 0.004f, 0.030f), 0.001f, MatVoid,
                          new Vector3(0f, BarrelY, 0.482f),
                          -45f + i * 90f, Vector3.forward);
            }
            // Short dark cylinder from Z 0.503 to 0.517 inside the muzzle end.
            AddCyl(b, MatVoid, MatVoid, 0.006f, 0.006f, 0.014f, 10,
                   new Vector3(0f, BarrelY, 0.510f), 'z');

            // gas block over barrel mid-section
            AddCyl(b, MatSteel, MatSteel, 0.024f, 0.018f, 0.062f, 3,
                   new Vector3(0f, BarrelY + 0.022f, 0.335f), 'y', 180f, Vector3.up);
            // side only takes -1 and 1, mirroring one box to X -0.014 and +0.014 above the
            // three-segment, triangular gas block, with the void slot added next between them.
            for (int side = -1; side <= 1; side += 2)
            {
                AddBox(b, new Vector3(0.005f, 0.026f, 0.016f), 0.0015f, MatSteel,
                       new Vector3(side * 0.014f, BarrelY + 0.052f, 0.335f));
            }
            AddBox(b, new Vector3(0.004f, 0.020f, 0.004f), 0.0008f, MatVoid,
                   new Vector3(0f, BarrelY + 0.050f, 0.335f));

            // front sight housing
            AddBox(b, new Vector3(0.014f, 0.016f, 0.030f), 0.002f, MatSteel,
                   new Vector3(0f, BarrelY - 0.018f, 0.342f));

            // gas tube
            AddCyl(b, MatSteel, MatSteel, 0.0045f, 0.0045f, 0.15f, 8,
                   new Vector3(0f, BarrelY + 0.018f, 0.26f), 'z');
            // Thinner tube at RailTop height, spanning Z 0.145 to 0.235.
            AddCyl(b, MatSteel, MatSteel, 0.0032f, 0.0032f, 0.09f, 8,
                   new Vector3(0f, RailTop, 0.19f), 'z');

            // ----- handguard (free-floated quad rail) -----
            AddCyl(b, MatBlack, MatBlack, 0.0295f, 0.029f, HgD, 16,
                   new Vector3(0f, BarrelY - 0.012f, HgZ), 'z', 11.25f, Vector3.forward);
            // The 16-segment shell above is turned 11.25 degrees, half a 22.5 degree segment, so
            // flat faces rather than edges point up, down and sideways. These rails sit ±0.034
            // from its axis and, 0.010 tall, span 0.029 to 0.039 out, starting just inside the
            // 0.0295 shell.
            for (int side = -1; side <= 1; side += 2)
            {
                AddBox(b, new Vector3(0.02f, 0.010f, 0.30f), 0.002f, MatAlu,
                       new Vector3(0f, BarrelY - 0.012f + side * 0.034f, HgZ));
            }
            // Seven vent holes per side at Z 0.010 to 0.250 in 0.040 steps; the 'x' axis lays each
            // short cylinder across the shell wall at X ±0.029.
            for (int i = 0; i < 7; i++)
            {
                float cz = 0.010f + i * 0.040f;
                for (int side = -1; side <= 1; side += 2)
                {
                    AddCyl(b, MatVoid, MatVoid, 0.0078f, 0.0078f, 0.007f, 10,
                           new Vector3(side * 0.029f, BarrelY - 0.012f, cz), 'x');
                }
            }
            // Eight slots per rail at Z -0.005 to 0.268, 0.039 apart; at ±0.039 from the axis they
            // sit on the rail tops, within the rails' Z range of -0.020 to 0.280.
            for (int i = 0; i < 8; i++)
            {
                float cz = -0.005f + i * 0.039f;
                for (int side = -1; side <= 1; side += 2)
                {
                    AddBox(b, new Vector3(0.021f, 0.003f, 0.012f), 0.001f, MatVoid,
                           new Vector3(0f, BarrelY - 0.012f + side * 0.039f, cz));
                }
            }
            // Same 16 segments and 11.25 degree turn as the shell, so the end cap's flats line up
            // with it.
            AddCyl(b, MatSteel, MatSteel, 0.0315f, 0.0305f, 0.016f, 16,
                   new Vector3(0f, BarrelY - 0.012f, 0.300f), 'z', 11.25f, Vector3.forward);

            // Spans Z -0.051 to -0.033, covering the joint between the handguard rear (-0.0325)
            // and the receiver front (-0.0355).
            AddBox(b, new Vector3(0.062f, 0.058f, 0.018f), 0.007f, MatSteel,
                   new Vector3(0f, BarrelY - 0.012f, -0.042f));

            // ----- upper receiver -----
            AddBox(b, new Vector3(RecvW, RecvH, RecvD), 0.018f, MatAlu,
                   new Vector3(0f, 0f, RecvZ));
            // 0.002 wider than the receiver, so this strip stands 0.001 proud on each side at Y
            // 0.012.
            AddBox(b, new Vector3(RecvW + 0.002f, 0.002f, RecvD - 0.01f), 0.001f, MatSteel,
                   new Vector3(0f, BarrelY - 0.010f, RecvZ));

            // side * 42 mirrors the tilt: the piece at X -0.020 turns -42 degrees about Z, the one
            // at +0.020 turns +42.
            for (int side = -1; side <= 1; side += 2)
            {
                AddBoxRot(b, new Vector3(0.020f, 0.016f, RecvD - 0.006f), 0.004f, MatAlu,
                          new Vector3(side * 0.020f, 0.027f, RecvZ),
                          side * 42f, Vector3.forward);
            }

            // With a 0.004 width, this recess's chamfer is cut from 0.001 to 0.0009 by the 45
            // percent cap in MeshBuilder.AddBox.
            AddBox(b, new Vector3(0.004f, 0.022f, 0.054f), 0.001f, MatVoid,
                   new Vector3(0.024f, 0.014f, -0.103f));
            // Centred at X 0.0288 against the receiver's half-width of 0.028, so the 0.0022-thick
            // mark stands about 0.0019 out from the right face.
            AddBox(b, new Vector3(0.0022f, 0.006f, 0.058f), 0.0008f, MatMark,
                   new Vector3(0.0288f, -0.017f, -0.122f));

            for (int i = 0; i < 2; i++)
            {
                // Two polished pins 0.166 apart, at Z -0.060 and -0.226.
                AddCyl(b, MatBright, MatBright, 0.005f, 0.005f, 0.005f, 8,
                       new Vector3(0.0288f, -0.024f, -0.060f - i * 0.166f), 'x');
            }

            // ejection port
            AddBox(b, new Vector3(0.006f, 0.026f, 0.058f), 0.002f, MatVoid,
                   new Vector3(0.0280f, 0.014f, -0.103f));
            AddBoxRot(b, new Vector3(0.0100f, 0.020f, 0.026f), 0.003f, MatAlu,
                      new Vector3(0.0340f, 0.012f, -0.143f), -18f, Vector3.up);

            AddCyl(b, MatSteel, MatSteel, 0.0075f, 0.0075f, 0.022f, 8,
                   new Vector3(0.0380f, 0.010f, -0.238f), 'x');

            // Block under the receiver spanning Y -0.067 to -0.037 and Z -0.145 to -0.071.
            AddBox(b, new Vector3(0.044f, 0.030f, 0.074f), 0.004f, MatAlu,
                   new Vector3(0f, -0.052f, -0.108f));

            // ----- picatinny top rail -----
            AddPicatinny(b, -0.2525f, 0.29f, RecvTop);

            // front + rear carry handle
            AddBox(b, new Vector3(0.030f, 0.012f, 0.190f), 0.002f, MatBlack,
                   new Vector3(0f, RailTop + 0.006f, -0.160f));
            // Left-side pairs at Z -0.076 and -0.234, each a wider cylinder at X -0.024 and a
            // thinner one further out at X -0.030.
            foreach (float sz in new[] { RecvZ + 0.072f, RecvZ - 0.086f })
            {
                AddCyl(b, MatSteel, MatSteel, 0.009f, 0.009f, 0.014f, 8,
                       new Vector3(-0.024f, RailTop + 0.006f, sz), 'x');
                AddCyl(b, MatSteel, MatSteel, 0.004f, 0.004f, 0.020f, 6,
                       new Vector3(-0.030f, RailTop + 0.006f, sz), 'x');
            }
            foreach (float sz in new[] { RecvZ + 0.070f, RecvZ - 0.086f })
            {
                AddBox(b, new Vector3(0.016f, 0.030f, 0.013f), 0.0015f, MatBlack,
                       new Vector3(0f, RailTop + 0.027f, sz));
            }
            // split rear handle legs
            for (int side = -1; side <= 1; side += 2)
                AddBox(b, new Vector3(0.004f, 0.026f, 0.168f), 0.0012f, MatBlack,
                       new Vector3(side * 0.009f, BarrelY + 0.052f, -0.158f));
            // Top bar at Y 0.093 over the split legs.
            AddBox(b, new Vector3(0.022f, 0.011f, 0.19f), 0.0015f, MatBlack,
                   new Vector3(0f, BarrelY + 0.071f, -0.16f));
            // Stack at Z -0.218: a vertical drum, a wider thin steel disc above it, then a knob
            // along X to the right.
            AddCyl(b, MatBlack, MatBlack, 0.012f, 0.012f, 0.024f, 12,
                   new Vector3(0f, BarrelY + 0.088f, -0.218f), 'y');
            AddCyl(b, MatSteel, MatSteel, 0.016f, 0.016f, 0.005f, 16,
                   new Vector3(0f, BarrelY + 0.102f, -0.218f), 'y');
            AddCyl(b, MatSteel, MatSteel, 0.010f, 0.010f, 0.013f, 10,
                   new Vector3(0.018f, BarrelY + 0.080f, -0.218f), 'x');
            AddBox(b, new Vector3(0.006f, 0.012f, 0.007f), 0.001f, MatBlack,
                   new Vector3(0f, BarrelY + 0.082f, -0.248f));
            AddBox(b, new Vector3(0.003f, 0.004f, 0.004f), 0.0005f, MatVoid,
                   new Vector3(0f, BarrelY + 0.087f, -0.251f));
            // Two polished pieces at RailTop + 0.002, behind the receiver's rear end at Z -0.2605.
            AddBox(b, new Vector3(0.014f, 0.012f, 0.060f), 0.003f, MatBright,
                   new Vector3(0f, RailTop + 0.002f, -0.313f));
            AddBox(b, new Vector3(0.034f, 0.010f, 0.014f), 0.003f, MatBright,
                   new Vector3(0f, RailTop + 0.002f, -0.341f));

            // pistol grip
            AddCyl(b, MatBlack, MatBlack, 0.026f, 0.021f, 0.108f, 8,
                   new Vector3(0f, BarrelY - 0.122f, -0.226f), 'y', 20f, Vector3.right);
            // Shares the 20 degree tilt about X with the eight-sided grip cylinder above, which
            // narrows from 0.026 at the bottom to 0.021 at the top; this plate sits near its lower
            // end.
            AddBoxRot(b, new Vector3(0.036f, 0.008f, RecvW), 0.003f, MatBlack,
                      new Vector3(0f, BarrelY - 0.174f, -0.240f), 20f, Vector3.right);
            // Six grooves stepping 0.014 down from Y -0.082, all at Z -0.210 with the same 20
            // degree tilt.
            for (int i = 0; i < 6; i++)
            {
                AddBoxRot(b, new Vector3(0.036f, 0.003f, 0.010f), 0.0008f, MatVoid,
                          new Vector3(0f, -0.082f - i * 0.014f, -0.210f), 20f, Vector3.right);
            }

            // takedown pins
            for (int side = -1; side <= 1; side += 2)
            {
                // The nested loops give four pins: X ±0.029 at Z -0.073 and -0.223.
                for (int i = 0; i < 2; i++)
                {
                    AddCyl(b, MatSteel, MatSteel, 0.0042f, 0.0042f, 0.006f, 6,
                           new Vector3(side * 0.029f, -0.022f, -0.073f - i * 0.150f), 'x');
                }
            }

            // trigger guard, selector lever, mag catch, release
            AddBox(b, new Vector3(0.010f, 0.030f, 0.010f), 0.002f, MatAlu,
                   new Vector3(0f, -0.058f, -0.168f));
            AddBox(b, new Vector3(0.010f, 0.010f, 0.070f), 0.002f, MatAlu,
                   new Vector3(0f, -0.074f, -0.203f));
            AddBoxRot(b, new Vector3(0.008f, 0.026f, 0.012f), 0.002f, MatSteel,
                      new Vector3(0f, -0.050f, -0.200f), -12f, Vector3.right);
            // Left-side cylinder at X -0.028, with an orange mark placed 0.014 above it.
            AddCyl(b, MatSteel, MatSteel, 0.009f, 0.009f, 0.012f, 8,
                   new Vector3(-0.028f, -0.008f, -0.178f), 'x');
            AddBox(b, new Vector3(0.004f, 0.010f, 0.030f), 0.001f, MatMark,
                   new Vector3(-0.028f, 0.006f, -0.178f));

            // magazine: two angled sections, floorplate and ribs
            AddBoxRot(b, new Vector3(0.028f, 0.094f, 0.064f), 0.0025f, MatAlu,
                      new Vector3(0f, -0.116f, -0.100f), -4f, Vector3.right);
            // The lower section turns -14 degrees against the upper section's -4, and the
            // floorplate shares the -14 so the two stay aligned.
            AddBoxRot(b, new Vector3(0.028f, 0.076f, 0.064f), 0.0025f, MatAlu,
                      new Vector3(0f, -0.196f, -0.078f), -14f, Vector3.right);
            AddBoxRot(b, new Vector3(0.032f, 0.013f, 0.070f), 0.003f, MatBlack,
                      new Vector3(0f, -0.234f, -0.062f), -14f, Vector3.right);
            // Three ribs step 0.040 down and 0.012 forward each, tilted -9 degrees, between the
            // two sections' angles.
            for (int i = 0; i < 3; i++)
            {
                AddBoxRot(b, new Vector3(0.030f, 0.006f, 0.006f), 0.001f, MatAlu,
                          new Vector3(0f, -0.102f - i * 0.040f, -0.094f + i * 0.012f), -9f, Vector3.right);
            }

            // buffer tube
            AddCyl(b, MatBlack, MatBlack, 0.019f, 0.019f, 0.062f, 10,
                   new Vector3(0f, -0.002f, -0.294f), 'z');

            // stock
            AddBox(b, new Vector3(0.040f, 0.062f, 0.112f), 0.003f, MatBlack,
                   new Vector3(0f, -0.006f, -0.360f));
            // This section and both butt-plate parts share the -3 degree tilt so their faces stay
            // parallel.
            AddBoxRot(b, new Vector3(0.044f, 0.086f, 0.104f), 0.003f, MatBlack,
                      new Vector3(0f, -0.014f, -0.450f), -3f, Vector3.right);

            AddBox(b, new Vector3(0.036f, 0.010f, 0.170f), 0.0025f, MatBlack,
                   new Vector3(0f, 0.030f, -0.393f));

            // butt plate
            AddBoxRot(b, new Vector3(0.046f, 0.100f, 0.016f), 0.003f, MatBlack,
                      new Vector3(0f, -0.018f, -0.504f), -3f, Vector3.right);
            // Slightly smaller dark plate spanning Z -0.5175 to -0.5105, reaching 0.0055 behind
            // the butt plate's rear face.
            AddBoxRot(b, new Vector3(0.042f, 0.096f, 0.007f), 0.0025f, MatVoid,
                      new Vector3(0f, -0.018f, -0.514f), -3f, Vector3.right);
            AddCyl(b, MatSteel, MatSteel, 0.007f, 0.007f, 0.010f, 8,
                   new Vector3(0f, -0.048f, -0.496f), 'x');
            // Small steel block at Z 0.302 below the barrel axis, just ahead of the handguard end
            // cap at 0.300.
            AddBox(b, new Vector3(0.012f, 0.018f, 0.010f), 0.002f, MatSteel,
                   new Vector3(0f, -0.014f, 0.302f));

            return b;
        }

        /// <summary>
        /// Composes all parts anew on each call and builds a mesh named M16A4 with one submesh per
        /// material id.
        /// </summary>
        public static Mesh BuildMesh()
        {
            return Compose().Build("M16A4", MaterialCount);
        }

        /// <summary>
        /// Indexed by material id, MatBlack through MatLens.
        /// </summary>
        public static readonly Color[] Colors =
        {
            new Color(0.150f, 0.152f, 0.158f), // 0 polymer
            new Color(0.235f, 0.242f, 0.255f), // 1 aluminium
            new Color(0.190f, 0.196f, 0.208f), // 2 steel: blued
            new Color(0.310f, 0.322f, 0.345f), // 3 bright: polished metal
            new Color(0.030f, 0.031f, 0.034f), // 4 void: recesses and bore
            new Color(0.760f, 0.470f, 0.120f), // 5 mark: orange
            new Color(0.180f, 0.400f, 0.540f)  // 6 lens
        };

        /// <summary>
        /// Per-id surface values in the same order as Colors, MaterialCount entries each.
        /// </summary>
        public static readonly float[] Metallic   = { 0.0f, 0.8f, 0.82f, 1.0f, 0.1f, 0.0f, 0.20f };
        public static readonly float[] Smoothness = { 0.10f, 0.46f, 0.40f, 0.70f, 0.08f, 0.30f, 0.90f };

        /// <summary>
        /// One name per submesh, in material-id order.
        /// </summary>
        public static readonly string[] MaterialNames =
        {
            "M16Polymer", "M16Receiver", "M16Steel", "M16Bright",
            "M16Recess", "M16Mark", "M16Lens"
        };

        // hand anchor point at the pistol grip
        public static readonly Vector3 GripPoint = new Vector3(0f, BarrelY - 0.122f, -0.195f);
    }
}
