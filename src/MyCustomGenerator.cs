/*
 * A MapMagic node that outputs, for each cell, how far the input height lies below the chosen
 * level, with zero wherever the input is at or above it. A disabled node passes its input through
 * unchanged. chunk.stop is checked before and after the loop, so a chunk that is stopped produces
 * no output.
 */
using System.Collections.Generic;
using MapMagic;

[System.Serializable]
public class MyCustomGenerator : Generator
{
    public Input input = new Generator.Input(InoutType.Map);
    public Output output = new Generator.Output(InoutType.Map);
    public float level = 1f;
	
	public override IEnumerable<Input> Inputs() { yield return input; }
	public override IEnumerable<Output> Outputs () { yield return output; }
	
	public override void Generate (Chunk chunk, Biome biome=null)
	{
		Matrix matrix = (Matrix)input.GetObject(chunk);
		if (matrix == null || chunk.stop) return;

        // This generator does nothing if it's deactivated in the editor! 
        // Don't forget to check this. Or user will wonder why his graph is hanging on.
        if (!enabled)
        {
            output.SetObject(chunk, matrix);
            return;
        }

        // A fresh matrix with the same rect keeps the input unmodified for other nodes that read
        // it.
        Matrix result = new Matrix(matrix.rect);

        Coord min = matrix.rect.Min; Coord max = matrix.rect.Max;
        // Max is treated as exclusive, so the loops cover exactly the rect's cells.
        for (int x=min.x; x<max.x; x++)
            for (int z=min.z; z<max.z; z++)
            {
                // With level 1, a height of 0.3 gives 0.7, while a height of 1.2 gives -0.2, which
                // is stored as 0.
                float val = level - matrix[x, z];
                result[x, z] = val>0? val : 0;
            }

        if (chunk.stop) return;

        // Passing resulting matrix to the output.
        // Any other node that will require this output will receive this value.
        output.SetObject(chunk, result);
	}

    /// <summary>
    /// Draws one row with the input and output connectors, then a slider that keeps level between 0
    /// and 2.
    /// </summary>
    public override void OnGUI()
    {
        // Layout may not look scary! It's just automating common GUI tasks.
        // If you want, you can use normal GUI elements - and result will be the same.
        // Also node if free to draw any additional elements around or inside if needed.

        // Simple row with an input and an output icon:
        layout.Par(20);
        input.DrawIcon(layout, "Input");
        output.DrawIcon(layout, "Output", show:false);

        // Slider field to adjust the level:
        layout.Field(ref level, "Level", min: 0f, max: 2f);
    }
}
