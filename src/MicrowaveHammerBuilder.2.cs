using UnityEngine;

namespace M16A4;

/// <summary>
/// Builds the Microwave Hammer mesh: a microwave oven body mounted on a pipe handle.
///
/// Built from pure data with no game references, out of chamfered boxes and cylinders.
///
/// Local frame: X right, Y up, Z forward. The grip point sits on the handle at GripPoint.
/// </summary>
static class MicrowaveHammerBuilder
{
    /// <summary>
    /// Indices into Colors and MaterialNames; each constant must stay equal to its position in both
    /// arrays.
    /// </summary>
    public const int MatBody = 0;     // warm white / cream shell
    public const int MatGlass = 1;    // dark door glass
    public const int MatChrome = 2;   // brushed cut edges, bolts, head band
    public const int MatScreen = 3;   // green numeric display
    public const int MatButton = 4;   // red buttons
    public const int MatPipe = 5;     // handle tube + shockproof ring
    public const int MatGrip = 6;     // rubber security studs
    public const int MatVoid = 7;     // dark apertures / recesses
    /// <summary>
    /// BuildMesh passes this to Build, so it must equal the length of Colors and of MaterialNames.
    /// </summary>
    public const int MaterialCount = 8;

    /// <summary>
    /// The column spans Y 0.165 to 0.395 (0.280 ± 0.115). Feet, air slots and cord are offset from
    /// these constants. The ring at 0.155 is not, and would need moving by hand.
    /// </summary>
    const float BodyY = 0.280f;       // oven column centre height
    const float BodyH = 0.230f;
    /// <summary>
    /// Z runs from -0.100 to 0.100. The door slab at -0.110 is 0.032 deep, so it spans -0.126 to
    /// -0.094 and stands 0.026 proud of the back face.
    /// </summary>
    const float BodyD = 0.200f;       // column depth (normal to the back)

    /// <summary>Assembles every part of the hammer, handle first, in the item frame.</summary>
    public static MeshBuilder Compose()
    {
        var m = new MeshBuilder();

        // The handle. An oven does not have one, but a hammer does, and the head only reads as
        // a hammer head while there is something to swing. A pipe wrapped in a rubber grip,
        // finished with a fat pommel.
        AddPart(m, MatPipe, MatPipe, 0.0195f, 0.0175f, 0.570f, 12, new Vector3(0f, -0.125f, 0f), 'y');
        // The tube spans -0.410 to 0.160 (centre -0.125, length 0.570). This cap covers the lower
        // end. The top end sinks into the ring (0.138 to 0.172) and the body bottom at 0.165.
        AddPart(m, MatPipe, MatPipe, 0.0285f, 0.027f, 0.022f, 12, new Vector3(0f, -0.400f, 0f), 'y');   // pommel cap
        // The sleeve spans -0.390 to -0.210 and is centred on GripPoint. Its radius of 0.0255 sits
        // outside the 0.0195 tube.
        AddPart(m, MatGrip, MatGrip, 0.0255f, 0.0255f, 0.180f, 12, new Vector3(0f, -0.300f, 0f), 'y');  // over the grip point
        for (int i = 0; i < 4; i++)   // rubber security studs
        {
            // Studs sit at -0.370, -0.328, -0.286 and -0.244, all inside the sleeve and 0.0015
            // proud of it.
            AddPart(m, MatGrip, MatGrip, 0.027f, 0.027f, 0.012f, 12,
                new Vector3(0f, -0.370f + i * 0.042f, 0f), 'y');
        }

        // Shockproof ring clamping handle to body.
        AddBox(m, new Vector3(0.092f, 0.034f, 0.092f), 0.006f, MatPipe, new Vector3(0f, 0.155f, 0f));

        // Outer cartoon body. The one generous bevel in the mod.
        AddBox(m, new Vector3(0.30f, BodyH, BodyD), 0.012f, MatBody, new Vector3(0f, BodyY, 0f));

        // Four dark feet just under the bottom face.
        for (int side = -1; side <= 1; side += 2)
        {
            // Centre Y = 0.280 - 0.115 - 0.007 = 0.158, so with a half-height of 0.007 each foot's
            // top meets the bottom face. X ±0.118 and Z ±0.072 stay inside the 0.150 by 0.100
            // half-footprint.
            for (int far = -1; far <= 1; far += 2)
            {
                AddBox(m, new Vector3(0.030f, 0.014f, 0.030f), 0.003f, MatVoid,
                    new Vector3(side * 0.118f, BodyY - BodyH * 0.5f - 0.007f, far * 0.072f));
            }
        }

        // Door: the head of the hammer AND the glass you would peer into. Seen from the back
        // this is one wide slab the same colour as the body, so the head silhouette is the
        // whole column, not some small plate stuck on the side.
        AddBox(m, new Vector3(0.150f, 0.130f, 0.032f), 0.006f, MatBody,
            new Vector3(0f, BodyY, -0.110f));
        // Dark slots at both side edges, front and back.
        for (int side = -1; side <= 1; side += 2)
        {
            // X ±0.149 against a half-width of 0.150, so the 0.008-wide slot straddles the side
            // face.
            AddBox(m, new Vector3(0.008f, 0.090f, 0.011f), 0.001f, MatVoid,
                new Vector3(side * 0.149f, BodyY, -0.085f));
            AddBox(m, new Vector3(0.008f, 0.090f, 0.011f), 0.001f, MatVoid,
                new Vector3(side * 0.149f, BodyY, 0.048f));
        }

        // Four dark air slots across the top of the cavity.
        for (int i = 0; i < 4; i++)
        {
            // Y = 0.395 + 0.006 = 0.401, so the slots span 0.397 to 0.405, just above the top
            // face. Z steps from -0.060 to 0.060 by 0.040.
            AddBox(m, new Vector3(0.150f, 0.008f, 0.008f), 0.001f, MatVoid,
                new Vector3(-0.020f, BodyY + BodyH * 0.5f + 0.006f, -0.060f + i * 0.040f));
        }

        // Chrome cavity frame, pulled left off centre with the panel column to its right.
        AddBox(m, new Vector3(0.208f, 0.196f, 0.018f), 0.004f, MatChrome,
            new Vector3(-0.035f, BodyY, 0.098f));
        // Dark door glass set into the frame.
        AddBox(m, new Vector3(0.184f, 0.174f, 0.012f), 0.003f, MatGlass,
            new Vector3(-0.035f, BodyY, 0.108f));

        // Three chrome shelf wires across the cavity.
        for (int i = 0; i < 3; i++)
        {
            // Z 0.1155 puts the wires just in front of the glass face at 0.114. Heights are 0.235,
            // 0.280 and 0.325.
            AddBox(m, new Vector3(0.174f, 0.004f, 0.004f), 0.001f, MatChrome,
                new Vector3(-0.035f, BodyY - 0.045f + 0.045f * i, 0.1155f));
        }
        // Two pan rails.
        for (int i = 0; i < 2; i++)
        {
            // X -0.105 and 0.035, both inside the glass span of -0.127 to 0.057.
            AddBox(m, new Vector3(0.004f, 0.166f, 0.004f), 0.001f, MatChrome,
                new Vector3(-0.105f + i * 0.140f, BodyY, 0.1155f));
        }

        // Chrome door bar with a mount at each end.
        AddPart(m, MatChrome, MatChrome, 0.0125f, 0.0125f, 0.150f, 8,
            new Vector3(0.062f, BodyY, 0.126f), 'y');
        for (int end = -1; end <= 1; end += 2)
        {
            // Y 0.210 and 0.350, at the ends of the bar (0.205 to 0.355).
            AddBox(m, new Vector3(0.022f, 0.016f, 0.020f), 0.003f, MatChrome,
                new Vector3(0.062f, BodyY + end * 0.070f, 0.108f));
        }

        // Control column to the cavity's right.
        AddBox(m, new Vector3(0.082f, 0.196f, 0.016f), 0.004f, MatChrome,
            new Vector3(0.110f, BodyY, 0.098f));

        // Green display at the top of the column.
        AddBox(m, new Vector3(0.058f, 0.032f, 0.008f), 0.002f, MatScreen,
            new Vector3(0.110f, BodyY + 0.074f, 0.104f));

        // Three red buttons stacked beneath it.
        for (int i = 0; i < 3; i++)
        {
            // Y 0.272, 0.242 and 0.212, below the display at 0.354.
            AddBox(m, new Vector3(0.042f, 0.015f, 0.008f), 0.002f, MatButton,
                new Vector3(0.110f, BodyY - 0.008f - i * 0.030f, 0.104f));
        }

        // Chrome dial below the buttons.
        AddPart(m, MatChrome, MatChrome, 0.019f, 0.019f, 0.014f, 10,
            new Vector3(0.110f, BodyY - 0.100f, 0.104f), 'z');

        // Display strip on the left face.
        AddBox(m, new Vector3(0.004f, 0.036f, 0.048f), 0.001f, MatScreen,
            new Vector3(-0.150f, BodyY + 0.048f, 0.030f));

        // Power cord hanging from the underside, ending in a plug.
        AddPart(m, MatVoid, MatVoid, 0.008f, 0.008f, 0.100f, 6,
            new Vector3(-0.075f, BodyY - BodyH * 0.5f - 0.050f, -0.085f), 'y');
        // The plug centre is 0.165 - 0.117 = 0.048, spanning 0.030 to 0.066, so it overlaps the
        // cord's lower end at 0.065.
        AddBox(m, new Vector3(0.030f, 0.036f, 0.024f), 0.004f, MatVoid,
            new Vector3(-0.075f, BodyY - BodyH * 0.5f - 0.117f, -0.085f));

        return m;
    }

    /// <summary>
    /// The part is translated in its own builder before merging, so the move applies only to it and
    /// not to what target already holds.
    /// </summary>
    static void AddBox(MeshBuilder target, Vector3 size, float chamfer, int mat, Vector3 pos)
    {
        var part = new MeshBuilder();
        part.AddBox(size, chamfer, mat);
        part.Translate(pos);
        target.Merge(part);
    }

    /// <summary>
    /// Same pattern as AddBox. Axis 'z' is used only for the dial.
    /// </summary>
    static void AddPart(MeshBuilder target, int sideMat, int capMat, float r0, float r1,
                        float length, int seg, Vector3 pos, char axis)
    {
        var part = new MeshBuilder();
        part.AddCylinder(r0, r1, length, seg, sideMat, capMat, axis);
        part.Translate(pos);
        target.Merge(part);
    }

    /// <summary>
    /// Composes a new builder on every call.
    /// </summary>
    public static Mesh BuildMesh() => Compose().Build("MicrowaveHammer", MaterialCount);

    // ---------------------------------------------------------------- palette and naming
    public static readonly Color[] Colors = new[]
    {
        new Color(0.860f, 0.700f, 0.340f),   // 0 Body — brass-cream
        new Color(0.050f, 0.055f, 0.065f),   // 1 Glass
        new Color(0.700f, 0.710f, 0.730f),   // 2 Chrome
        new Color(0.280f, 0.620f, 0.340f),   // 3 Screen
        new Color(0.850f, 0.150f, 0.120f),   // 4 Button
        new Color(0.520f, 0.540f, 0.580f),   // 5 Pipe
        new Color(0.150f, 0.160f, 0.180f),   // 6 Grip
        new Color(0.035f, 0.037f, 0.042f),   // 7 Recess void
    };

    /// <summary>
    /// Same order as the Mat constants and Colors.
    /// </summary>
    public static readonly string[] MaterialNames = new[]
    {
        "Shell", "DoorGlass", "Chrome", "Display", "Button", "Pipe", "Grip", "Recess",
    };

    /// <summary>
    /// Where a player's hand meets the item. The body above is far wider than it is deep, so the
    /// grip sits on the handle itself - the only part that is actually held.
    /// </summary>
    public static readonly Vector3 GripPoint = new Vector3(0f, -0.300f, 0f);
}
