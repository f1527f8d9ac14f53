/*
 * Adds box and cylinder geometry to a MeshExporter passed by ref, first as vertices and then as
 * faces that refer to them by index, and also offers small helpers for rotation and ARGB colour
 * packing. The face index lists hard-code where each vertex falls in the order these methods add
 * them, so reordering AddVertex calls changes the faces.
 */
using System;

namespace App.Meshes
{
	/// <summary>
	/// Static helpers that build shapes on a MeshExporter: vertices, faces, two-sided faces, rotations
	/// and smooth normals.
	/// </summary>
	public class MeshBuilder
	{
		public MeshBuilder()
		{}

		/// <summary>
		/// Each index is cast to short, so values above 32767 wrap. The return value is always 0.
		/// </summary>
		public static int AddPolygon(ref MeshExporter mesh, params int[] indices)
		{
			short[] shortIndices = new short[indices.Length];
			for(int i = 0; i < indices.Length; i++)
				shortIndices[i] = (short)indices[i];
			mesh.AddFaceIndices(shortIndices);
			return 0;
		}

		public static int AddDoubleSidedPolygon(ref MeshExporter mesh, params int[] indices)
		{
			short[] shortIndices = new short[indices.Length];
			for(int i = 0; i < indices.Length; i++)
				shortIndices[i] = (short)indices[i];
			mesh.AddDoubleSidedFace(shortIndices);
			return 0;
		}

		/// <summary>
		/// The sizes are half-extents, so the box spans from -width to +width. A zero height or
		/// depth falls back to width, so AddBox(m, 1, 0, 0) gives a cube 2 units on a side.
		/// </summary>
		public static void AddBox(ref MeshExporter mesh, float width, float height, float depth)
		{
			if(height == 0)
				height = width;
			if(depth == 0)
				depth = width;

			// Vertices 0 to 3 lie on the -depth side and 4 to 7 on the +depth side, each set going
			// (+,+), (+,-), (-,-), (-,+) in x and y.
			mesh.AddVertex(width, height, -depth);
			mesh.AddVertex(width, -height, -depth);
			mesh.AddVertex(-width, -height, -depth);
			mesh.AddVertex(-width, height, -depth);
			mesh.AddVertex(width, height, depth);
			mesh.AddVertex(width, -height, depth);
			mesh.AddVertex(-width, -height, depth);
			mesh.AddVertex(-width, height, depth);

			AddPolygon(ref mesh, 0, 1, 2, 3);
			AddPolygon(ref mesh, 3, 2, 6, 7);
			AddPolygon(ref mesh, 7, 6, 5, 4);
			AddPolygon(ref mesh, 4, 5, 1, 0);
			AddPolygon(ref mesh, 0, 3, 7, 4);
			AddPolygon(ref mesh, 1, 5, 6, 2);
		}

		/// <summary>
		/// Three sides or fewer becomes 6, so sides = 3 builds a hexagonal prism.
		/// </summary>
		public static void AddCylinder(ref MeshExporter mesh, int sides, float topRadius, float bottomRadius, float height)
		{
			sides = sides <= 3 ? 6 : sides;
			if(topRadius == 0 && bottomRadius == 0)
				return;

			float top = Math.Abs(topRadius);
			float bottom = Math.Abs(bottomRadius);
			// A zero radius is nudged to a tiny value, so that end still gets its own ring of
			// vertices.
			if(top == 0)		top = 0.00001F;
			if(bottom == 0)		bottom = 0.00001F;

			float cosAngle = 0, sinAngle = 0;
			for(int i = 0; i < sides; i++)
			{
				// Vertex 2i sits on the top ring at y = height/2 and vertex 2i+1 on the bottom
				// ring.
				cosAngle = (float)Math.Cos(((float)i / (float)sides) * 2 * Math.PI);
				sinAngle = (float)Math.Sin(((float)i / (float)sides) * 2 * Math.PI);

				mesh.AddVertex(top * cosAngle, height / 2, top * sinAngle);
				mesh.AddVertex(bottom * cosAngle, -height / 2, bottom * sinAngle);
			}

			for(int i = 0; i < sides; i++)
			{
				// The last side wraps back to the first: with 6 sides, i = 5 gives next = 0 and
				// the quad 11, 10, 0, 1.
				short next = (short)((i + 1) % (short)sides);
				short[] indices = new short[] {(short)((2 * i) + 1), (short)(2 * i), (short)(2 * next), (short)((2 * next) + 1)};
				mesh.AddFaceIndices(indices);
			}

			// The cap depends on the sign of the radius as passed, so a negative radius builds the
			// wall but leaves that end open.
			if(topRadius > 0)
			{
				short[] indices = new short[sides];
				// Slot 0 keeps its default 0, which equals 2*0. After the reverse, 4 sides give 6,
				// 4, 2, 0, the opposite winding from the bottom cap.
				for(short i = (short)(sides - 1); i > 0 ; i--)
					indices[i] = (short)(2 * i);
				Array.Reverse(indices);
				mesh.AddFaceIndices(indices);
			}

			if(bottomRadius > 0)
			{
				short[] indices = new short[sides];
				for(short i = (short)0; i < sides; i++)
					indices[i] = (short)((2 * i) + 1);
				mesh.AddFaceIndices(indices);
			}

			// This runs once all faces exist.
			mesh.ComputeNormals(true);
		}

		public static void Rotate(ref MeshExporter mesh, float x, float y, float z, float angle)
		{
			// A zero angle leaves the mesh as it is.
			if(angle == 0)
				return;

			mesh.RotateVertices(x, y, z, angle);
		}

		/// <summary>
		/// Color.FromArgb throws ArgumentException for any component outside 0 to 255. This
		/// overload sets alpha to 255.
		/// </summary>
		public static int PackColor(int red, int green, int blue)
		{
			return System.Drawing.Color.FromArgb(red, green, blue).ToArgb();
		}
		public static int PackColor(int alpha, int red, int green, int blue)
		{
			return System.Drawing.Color.FromArgb(alpha, red, green, blue).ToArgb();
		}
	}
}
