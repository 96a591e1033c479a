/*
 * Builds one mesh from chamfered boxes and cylinders, each tagged with a material index. Compose
 * adds every part through AddBox or AddPart, which build the part in its own MeshBuilder, shift it
 * by the given position and merge it into the shared builder. BuildMesh then passes the result to
 * Build with a mesh name and MaterialCount. The Mat constants pick entries of Colors and
 * MaterialNames by position.
 */
using UnityEngine;

namespace M16A4
{
    static class MicrowaveHammerBuilder
    {
        /// <summary>
        /// Indices into Colors and MaterialNames, which both hold exactly MaterialCount entries in
        /// this order, so a new material means extending all three together.
        /// </summary>
        public const int MatBody = 0;
        public const int MatGlass = 1;
        public const int MatChrome = 2;
        public const int MatScreen = 3;
        public const int MatButton = 4;
        public const int MatPipe = 5;
        public const int MatGrip = 6;
        public const int MatVoid = 7;
        public const int MaterialCount = 8;

        /// <summary>
        /// BodyY is the height most body details are placed from, including the feet, door, panel
        /// and buttons, so changing it moves them together.
        /// </summary>
        const float BodyY = 0.280f;
        const float BodyH = 0.230f;
        const float BodyD = 0.200f;

        public static readonly Color[] Colors =
        {
            new Color(0.86f, 0.70f, 0.34f), // Shell
            new Color(0.05f, 0.055f, 0.065f), // Glass
            new Color(0.70f, 0.71f, 0.73f), // Chrome
            new Color(0.28f, 0.62f, 0.34f), // Display
            new Color(0.85f, 0.15f, 0.12f), // Button
            new Color(0.52f, 0.54f, 0.58f), // Pipe
            new Color(0.15f, 0.16f, 0.18f), // Grip
            new Color(0.035f, 0.037f, 0.042f), // Recess
        };

        public static readonly string[] MaterialNames =
        {
            "Shell", "DoorGlass", "Chrome", "Display", "Button", "Pipe", "Grip", "Recess",
        };

        /// <summary>
        /// Equals the position of the 0.180 grip cylinder placed in Compose.
        /// </summary>
        public static readonly Vector3 GripPoint = new Vector3(0f, -0.3f, 0f);

        static void AddBox(MeshBuilder target, Vector3 size, float chamfer, int mat, Vector3 pos)
        {
            // A separate builder lets Translate move only this part before it is merged.
            var part = new MeshBuilder();
            part.AddBox(size, chamfer, mat);
            part.Translate(pos);
            target.Merge(part);
        }

        // Cylinder along one axis.
        static void AddPart(MeshBuilder target, int sideMat, int capMat, float r0, float r1,
            float length, int seg, Vector3 pos, char axis)
        {
            // Same pattern as AddBox; Compose passes y or z as the axis.
            var part = new MeshBuilder();
            part.AddCylinder(r0, r1, length, seg, sideMat, capMat, axis);
            part.Translate(pos);
            target.Merge(part);
        }

        public static MeshBuilder Compose()
        {
            var b = new MeshBuilder();

            AddPart(b, MatPipe, MatPipe, 0.0195f, 0.0175f, 0.570f, 12, new Vector3(0f, -0.125f, 0f), 'y');

            AddPart(b, MatPipe, MatPipe, 0.0285f, 0.0270f, 0.022f, 12, new Vector3(0f, -0.400f, 0f), 'y');

            AddPart(b, MatGrip, MatGrip, 0.0255f, 0.0255f, 0.180f, 12, new Vector3(0f, -0.300f, 0f), 'y');
            // Four rings at y -0.370, -0.328, -0.286 and -0.244, spaced 0.042 apart.
            for (int i = 0; i < 4; i++)
                AddPart(b, MatGrip, MatGrip, 0.0270f, 0.0270f, 0.012f, 12,
                    new Vector3(0f, -0.370f + i * 0.042f, 0f), 'y');

            AddBox(b, new Vector3(0.092f, 0.034f, 0.092f), 0.006f, MatPipe, new Vector3(0f, 0.155f, 0f));

            AddBox(b, new Vector3(0.300f, BodyH, BodyD), 0.012f, MatBody, new Vector3(0f, BodyY, 0f));

            // a and c take only -1 and 1, giving four boxes at x ±0.118 and z ±0.072, all at y
            // BodyY - 0.122 = 0.158.
            for (int a = -1; a <= 1; a += 2)
            {
                for (int c = -1; c <= 1; c += 2)
                {
                    AddBox(b, new Vector3(0.030f, 0.014f, 0.030f), 0.003f, MatVoid,
                        new Vector3(a * 0.118f, BodyY - 0.122f, c * 0.072f));
                }
            }

            AddBox(b, new Vector3(0.150f, 0.130f, 0.032f), 0.006f, MatBody, new Vector3(0f, BodyY, -0.110f));
            // Two slots on each side at x ±0.149, one at z -0.085 and one at z 0.048.
            for (int side = -1; side <= 1; side += 2)
            {
                AddBox(b, new Vector3(0.008f, 0.090f, 0.011f), 0.001f, MatVoid,
                    new Vector3(side * 0.149f, BodyY, -0.085f));
                AddBox(b, new Vector3(0.008f, 0.090f, 0.011f), 0.001f, MatVoid,
                    new Vector3(side * 0.149f, BodyY, 0.048f));
            }
            // Four thin bars at z -0.060, -0.020, 0.020 and 0.060, all at y BodyY + 0.121 = 0.401.
            for (int i = 0; i < 4; i++)
                AddBox(b, new Vector3(0.150f, 0.008f, 0.008f), 0.001f, MatVoid,
                    new Vector3(-0.020f, BodyY + 0.121f, -0.060f + i * 0.040f));

            AddBox(b, new Vector3(0.208f, 0.196f, 0.018f), 0.004f, MatChrome, new Vector3(-0.035f, BodyY, 0.098f));
            AddBox(b, new Vector3(0.184f, 0.174f, 0.012f), 0.003f, MatGlass, new Vector3(-0.035f, BodyY, 0.108f));
            // Horizontal bars at y 0.235, 0.280 and 0.325; the next loop adds vertical ones at x
            // -0.105 and 0.035.
            for (int i = 0; i < 3; i++)
                AddBox(b, new Vector3(0.174f, 0.004f, 0.004f), 0.001f, MatChrome,
                    new Vector3(-0.035f, BodyY - 0.045f + i * 0.045f, 0.1155f));
            for (int a = 0; a < 2; a++)
                AddBox(b, new Vector3(0.004f, 0.166f, 0.004f), 0.001f, MatChrome,
                    new Vector3(-0.105f + a * 0.140f, BodyY, 0.1155f));

            AddPart(b, MatChrome, MatChrome, 0.0125f, 0.0125f, 0.150f, 8,
                new Vector3(0.062f, BodyY, 0.126f), 'y');
            // side -1 and 1 put the two boxes at y 0.210 and 0.350.
            for (int side = -1; side <= 1; side += 2)
                AddBox(b, new Vector3(0.022f, 0.016f, 0.020f), 0.003f, MatChrome,
                    new Vector3(0.062f, BodyY + side * 0.070f, 0.108f));

            AddBox(b, new Vector3(0.082f, 0.196f, 0.016f), 0.004f, MatChrome, new Vector3(0.110f, BodyY, 0.098f));
            AddBox(b, new Vector3(0.058f, 0.032f, 0.008f), 0.002f, MatScreen, new Vector3(0.110f, BodyY + 0.074f, 0.104f));
            // Steps down from BodyY - 0.008 in 0.030 steps: y 0.272, 0.242 and 0.212.
            for (int i = 0; i < 3; i++)
                AddBox(b, new Vector3(0.042f, 0.015f, 0.008f), 0.002f, MatButton,
                    new Vector3(0.110f, BodyY - 0.008f - i * 0.030f, 0.104f));

            AddPart(b, MatChrome, MatChrome, 0.019f, 0.019f, 0.014f, 10, new Vector3(0.110f, 0.180f, 0.104f), 'z');

            AddBox(b, new Vector3(0.004f, 0.036f, 0.048f), 0.001f, MatScreen, new Vector3(-0.150f, 0.328f, 0.030f));

            AddPart(b, MatVoid, MatVoid, 0.008f, 0.008f, 0.100f, 6, new Vector3(-0.075f, 0.115f, -0.085f), 'y');
            AddBox(b, new Vector3(0.030f, 0.036f, 0.024f), 0.004f, MatVoid, new Vector3(-0.075f, 0.048f, -0.085f));

            return b;
        }

        /// <summary>
        /// Every material index used in Compose is below MaterialCount, which Build receives along
        /// with the mesh name.
        /// </summary>
        public static Mesh BuildMesh()
        {
            return Compose().Build("MicrowaveHammer", MaterialCount);
        }
    }
}
