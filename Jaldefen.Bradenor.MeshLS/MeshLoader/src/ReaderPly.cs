/*
 * Reads a PLY mesh file into a DataSet. ReadFile scans the text header line by line, recording the
 * vertex and face counts, the storage format, and the type of each vertex property. It also
 * tallies the byte sizes of vertex records and face lists and the header's own byte length. For
 * ASCII files, ReadVertices and then ReadPolygons keep reading the same StreamReader after
 * end_header. For binary files, ReadVerticesBinary and ReadFacesBinary seek the underlying stream
 * to the header length and decode fixed-size records. The readers share numberOfVertices,
 * numberOfCells, dataSet, actualLine and exception, and ReadFile's catch turns any failure into an
 * MveException carrying the stored message or the current line number.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Globalization;

using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Core;


namespace Jaldefen.Bradenor.MeshLS
{
	/// <summary>
	/// Summary description for ReaderPly.
	/// </summary>
	public class ReaderPly
	{
		/// <summary>
		/// Face count parsed from the "element fac..." header line; it bounds the face loops in
		/// ReadPolygons and ReadFacesBinary.
		/// </summary>
		private int numberOfCells = 0;
		/// <summary>
		/// Vertex count parsed from the "element ver..." header line; it bounds the vertex loops
		/// and is the exclusive upper limit in every face index check.
		/// </summary>
		private int numberOfVertices = 0;
		private DataSet dataSet;				// universal data object
		/// <summary>
		/// Incremented for header and ASCII body lines only, so after a binary read failure the
		/// reported line is the end of the header.
		/// </summary>
		private int actualLine = 0;				// aktualne zpracovavany radek
		/// <summary>
		/// Set to a specific message just before a throw; while it stays null, ReadFile's catch
		/// reports the generic message with actualLine instead.
		/// </summary>
		private string exception = null;

		public ReaderPly()
		{
		}

		/**
		 * @param fileName cesta k celemu souboru, ktery se bude cist
		 * @return vystupni data ulozena v datove strukture universal DataSet
		 * @throws IOException zachytava a prenasi chyby ve vstupnim souboru
		 */
		public DataSet ReadFile(String fileName)
		{
			StreamReader sr = new StreamReader(fileName);
			string line = null;
			// Counts down from 2, once per vertex or face element line; at 0 the DataSet is
			// created, and a nonzero value after the header is reported as a missing count.
			byte headersRead = 2;
			Format format = Format.ascii ;
			ReadingStage readingStage = ReadingStage.none;
			// Byte size of one binary vertex record, summed over all vertex properties; for float
			// x, y, z plus uchar red, green, blue it is 3*4 + 3*1 = 15.
			int vertexDataLength = 0;												// in bytes
			// Taken from the first vertex property alone and used as the width of each of the
			// three coordinates.
			int vertexCoordinateLength = 0;											// in bytes
			// Byte width of a face list's count prefix; for "property list uchar int
			// vertex_indices" this becomes 1 and faceListItemLength becomes 4.
			int faceListLengthLength = 0;											// in bytes
			int faceListItemLength = 0;												// in bytes
			// Offset of the first binary data byte; it adds line.Length per header line, which
			// equals the byte count for single-byte header text.
			int headerLength = 0;
			try
			{
				// header lines end with \n or \r\n; the byte after "ply" tells which
				sr.BaseStream.Position = 3;
				// For a file starting "ply\r\n", byte 3 is '\r', so each header line ends in 2
				// bytes; for "ply\n" it is 1.
				int newLineLength = sr.BaseStream.ReadByte() == '\r' ? 2 : 1;
				// Rewinds before the StreamReader's first ReadLine, so the header is parsed from
				// the start of the file.
				sr.BaseStream.Position = 0;
				List<PropertyInfo> vertexPropertyInfoList = new List<PropertyInfo>();
				// Exits with line holding the end_header text, or null if the file ends first, in
				// which case the length addition after the loop throws and the catch reports the
				// line number.
				while((line = sr.ReadLine()) != null && !line.StartsWith("end_header"))
				{
					this.actualLine++;
					headerLength += line.Length + newLineLength;

					// These specific prefixes are tested before the generic "element" branch, so
					// other element types fall through to resetting the stage.
					if(line.StartsWith("element ver")) 
					{
						numberOfVertices = IntNumber(line);
						readingStage = ReadingStage.vertex;
						headersRead--;
					}
					else if(line.StartsWith("element fac"))
					{
						numberOfCells = IntNumber(line);
						readingStage = ReadingStage.face;
						headersRead--;
					}
					else if(line.StartsWith("format"))
					{
						// In "format binary_little_endian 1.0", segments[1] is the format name;
						// any unrecognised name is treated as ascii.
						string[] segments = line.Split(' ');
						if(segments[1] == "binary_big_endian")
						{
							format = Format.binary_big_endian;
						}
						else if(segments[1] == "binary_little_endian")
						{
							format = Format.binary_little_endian;
						}
						else
						{
							format = Format.ascii;
						}
					}
					else if(line.StartsWith("element"))
					{
						// Property lines of any other element are ignored until a vertex or face
						// element line appears again.
						readingStage = ReadingStage.none;
					}
					else if(line.StartsWith("property"))
					{
						switch(readingStage)
						{
							case ReadingStage.vertex:
								string[] segments = line.Split(' ');
								// Only the first vertex property sees vertexDataLength == 0, so
								// "property float x" fixes the coordinate width at 4.
								if(vertexDataLength == 0)
								{
									switch(segments[1])
									{
										
										case "float":
											vertexCoordinateLength = 4;
											break;
										case "double":
											vertexCoordinateLength = 8;
											break;
										default:
											break;
									}
								}
								// Each recognised property is recorded with its CLR type in
								// declaration order, so list position matches byte order in a
								// binary record. Unknown types add neither size nor an entry.
								switch(segments[1])
								{
									case "float":
										vertexDataLength += 4;
										vertexPropertyInfoList.Add(new PropertyInfo(segments[2], typeof(float)));
										break;
									case "double":
										vertexDataLength += 8;
										vertexPropertyInfoList.Add(new PropertyInfo(segments[2], typeof(double)));
										break;
									case "uint":
										vertexDataLength += 4;
										vertexPropertyInfoList.Add(new PropertyInfo(segments[2], typeof(uint)));
										break;
									case "int":
										vertexDataLength += 4;
										vertexPropertyInfoList.Add(new PropertyInfo(segments[2], typeof(int)));
										break;
									case "ushort":
										vertexDataLength += 2;
										vertexPropertyInfoList.Add(new PropertyInfo(segments[2], typeof(ushort)));
										break;
									case "short":
										vertexDataLength += 2;
										vertexPropertyInfoList.Add(new PropertyInfo(segments[2], typeof(short)));
										break;
									case "uchar":
										vertexDataLength += 1;
										vertexPropertyInfoList.Add(new PropertyInfo(segments[2], typeof(byte))); 
										break;
									case "char":
										vertexDataLength += 1;
										vertexPropertyInfoList.Add(new PropertyInfo(segments[2], typeof(sbyte)));
										break;
									default:
										break;
								}
								break;
							case ReadingStage.face:
								// For "property list uchar int vertex_indices", segments[2] is the
								// count type and segments[3] is the index type.
								segments = line.Split(' ');
								// only the vertex index list is read; scalar face properties are skipped
								if(segments[1] != "list")
									break;
								switch(segments[2])
								{
								
									case "float":
										faceListLengthLength += 4;
										break;
									case "double":
										faceListLengthLength += 8;
										break;
									case "uint":
										faceListLengthLength += 4;
										break;
									case "int":
										faceListLengthLength += 4;
										break;
									case "ushort":
										faceListLengthLength += 2;
										break;
									case "short":
										faceListLengthLength += 2;
										break;
									case "uchar":
										faceListLengthLength += 1;
										break;
									case "char":
										faceListLengthLength += 1;
										break;
									default:
										break;
								}
								switch(segments[3])
								{
									case "float":
										faceListItemLength += 4;
										break;
									case "double":
										faceListItemLength += 8;
										break;
									case "uint":
										faceListItemLength += 4;
										break;
									case "int":
										faceListItemLength += 4;
										break;
									case "ushort":
										faceListItemLength += 2;
										break;
									case "short":
										faceListItemLength += 2;
										break;
									case "uchar":
										faceListItemLength += 1;
										break;
									case "char":
										faceListItemLength += 1;
										break;
									default:
										break;
								}
								break;
							default:
								break;
						}
					}
					// After both counts are known, this runs on every later header line as well,
					// rebuilding the DataSet; the same list object is assigned each time, so later
					// properties still reach it.
					if(headersRead == 0)
					{
						// every declared element occupies at least one byte of the file
						if(numberOfVertices < 0 || numberOfCells < 0 || (long)numberOfVertices + numberOfCells > sr.BaseStream.Length)
						{
							exception = "Invalid file format - number of faces and/or number of vertices is out of range.";
							throw new MveException(null);
						}
						dataSet = new DataSet(numberOfVertices, numberOfCells, 0);
						dataSet.vertexPropertyInfoList = vertexPropertyInfoList;
					}
				}
				
				// write headerLength
				headerLength += line.Length + newLineLength;

				if(headersRead != 0)
				{
					exception = "Invalid file format - can't find number of triangles and/or number of vertices.";
					throw new MveException(null);
				}

				// The first three vertex properties are taken as coordinates and each later one
				// gets a slot. Only integer-typed slots get an MveInt array; float and double
				// slots stay null. With fewer than three properties the negative length throws
				// into the catch.
				dataSet.vertexAttrs = new UniformDataArray[dataSet.vertexPropertyInfoList.Count - 3];
				for(int i = 0; i < dataSet.vertexPropertyInfoList.Count - 3; i++)
				{
					Type type = dataSet.vertexPropertyInfoList[i + 3].type;
					if(type == typeof(byte) || type == typeof(sbyte) || type == typeof(int) || type == typeof(uint) ||type == typeof(short) || type == typeof(ushort))
						dataSet.vertexAttrs[i] = new UniformDataArray(typeof(MveInt), numberOfVertices);
				}

				// The ASCII readers continue from the StreamReader's position after end_header,
				// with vertex lines first and then face lines.
				if(format == Format.ascii)
				{
					/* read vertices */
					ReadVertices(ref sr);

					/* read polygons */
					ReadPolygons(ref sr);
				}
				else
				{
					// The binary readers seek by headerLength on the raw stream, because the
					// StreamReader may already have buffered bytes past the header.
					ReadVerticesBinary(ref sr, format, vertexDataLength, vertexCoordinateLength, numberOfVertices, headerLength, dataSet.vertexPropertyInfoList);
					ReadFacesBinary(ref sr, format, numberOfCells, faceListLengthLength, faceListItemLength);
				}
			}
			catch(Exception)
			{
				// Closes the file on every failure path before rethrowing as MveException.
				sr.Close();
				if(this.exception == null)
					throw new MveException("Error in input file on line " + this.actualLine + ".");
				else
					throw new MveException(this.exception);
			}
			sr.Close();

			return dataSet;
		}

		/**
		 * z radku vybere cislo, ktere je koncove
		 */
		private int IntNumber(String line)
		{
			// Returns the last token after splitting on space, colon and tab; "element vertex 8"
			// gives 8, while a trailing separator leaves an empty token that int.Parse rejects.
			char[] c = " :\t".ToCharArray();
			string[] column = line.Split(c);		// podle techto znaku rozdelovat

			return int.Parse(column[column.Length-1]);		// vrati posledni z retezce
		}	

		private Point3D ReadPoint3D(String line)
		{
			string[] column;		// docasne pole retezcu - slozky ve vstupnim ASCII souboru
			int ind = 0;			// indexovani prace slozky
			// A new NumberFormatInfo uses '.' as the number decimal separator, so Double.Parse
			// does not depend on the machine culture.
			System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
			provider.CurrencyDecimalSeparator = ".";		// prenastavi se oddelovac na tecku

			column = line.Split(" :\t".ToCharArray());
			// Moves non-empty tokens to the front so repeated separators do not shift columns;
			// "1.0  2.0 3.0" compacts to 1.0, 2.0, 3.0. Only the first three are parsed, so extra
			// columns are ignored.
			for(int i = 0; i < column.Length; i++)
			{
				if(column[i].Trim() != "")
				{
					column[ind++] = column[i];
				}
			}
			return new Point3D(Double.Parse(column[0], provider), Double.Parse(column[1], provider), Double.Parse(column[2], provider));
		}

		private Polygon ReadPolygon(String line)
		{
			string[] column;
			int[] index;
			int icolumn = 0;

			column = line.Split(" :\t".ToCharArray());
			for(int i = 0; i < column.Length; i++)
			{
				if(column[i].Trim() != "")
				{
					column[icolumn++] = column[i];
				}
			}
			// The leading token is the vertex count; "3 0 1 2" gives icolumn 4, and 3 ≤ 4 - 1
			// passes, while "4 0 1 2" throws.
			int cellPointCount = Int32.Parse(column[0]);			// pocet bodu v bunce
			if(cellPointCount < 0 || cellPointCount > icolumn - 1)
				throw new MveException(null);
			index = new int[cellPointCount];
			for(int i = 0; i < cellPointCount; i++)
			{
				index[i] = Int32.Parse(column[i+1]);
			}

			return new Polygon(index);
		}

		private void ReadVertices(ref StreamReader streamReader)
		{
			Point3D actualVertex;					// aktualni zpracovavany vrchol
			string line;							// aktualne nacitany radek
			int ind = 0;							// index vertexu

			// Blank lines are skipped and reading stops after numberOfVertices entries; if the
			// file ends first, fewer vertices are stored and no error is raised here.
			while((line = streamReader.ReadLine()) != null)		// cte po radcich - radky nemusi byt oddeleny presne znakem konce radku
			{
				this.actualLine++;
				line = line.Trim();

				if(line == "")
				{
					continue;
				}
				actualVertex = ReadPoint3D(line);
				dataSet.AddVertex(ind, actualVertex);
				if((++ind) == numberOfVertices)		// pocet prectenych vrcholu = pocet vrcholu ze souboru
					break;
			}
		}

		// conversion methods for conversion endian-type of read variables from ply file
		private byte[] reverse4(byte[] original, int pos)
		{
			// Copies four bytes starting at pos in reverse order. For example, 3F 80 00 00 becomes
			// 00 00 80 3F, which BitConverter.ToSingle reads as 1.0f on a little-endian host.
			byte[] result = new byte[4];
			for(int i = 0; i < 4; i++)
				result[i] = original[pos + 3 - i];
			return result;
		}
		private byte[] reverse2(byte[] original, int pos)
		{
			byte[] result = new byte[2];
			for(int i = 0; i < 2; i++)
				result[i] = original[pos + 1 - i];
			return result;
		}
		private byte[] reverse8(byte[] original, int pos)
		{
			byte[] result = new byte[8];
			for(int i = 0; i < 8; i++)
				result[i] = original[pos + 7 - i];
			return result;
		}

		/* general method for reading binary files */
		private void ReadVerticesBinary(ref StreamReader streamReader, Format format, int vertexDataLength, int vertexCoordinateLength, int vertexCount, int headerLength, List<PropertyInfo> piList)
		{
			byte[] buffer;
			double[] vertexCoordinate;
			int pos;
			// This wraps the StreamReader's base stream, and the seek replaces whatever position
			// the StreamReader's buffering left.
			BinaryReader r = new BinaryReader(streamReader.BaseStream); //random access to read ply files
			r.BaseStream.Seek(headerLength, SeekOrigin.Begin); // skip the header

			if(format == Format.binary_big_endian)
			{
				for(int i = 0; i < vertexCount; i++)
				{
					// Reads one whole vertex record; the coordinates sit at offsets 0, 4, 8 for
					// floats or 0, 8, 16 for doubles.
					buffer = r.ReadBytes(vertexDataLength);
					vertexCoordinate = new double[3];
					if(vertexCoordinateLength == 4)
					{
						vertexCoordinate[0] = BitConverter.ToSingle(reverse4(buffer, 0), 0); 
						vertexCoordinate[1] = BitConverter.ToSingle(reverse4(buffer, 4), 0); 
						vertexCoordinate[2] = BitConverter.ToSingle(reverse4(buffer, 8), 0);
						pos = 12;
					}
					else if(vertexCoordinateLength == 8)
					{
						vertexCoordinate[0] = BitConverter.ToDouble(reverse8(buffer, 0), 0);
						vertexCoordinate[1] = BitConverter.ToDouble(reverse8(buffer, 8), 0);
						vertexCoordinate[2] = BitConverter.ToDouble(reverse8(buffer, 16), 0);
						pos = 24;
					}
					dataSet.AddVertex(i, new Point3D(vertexCoordinate[0], vertexCoordinate[1], vertexCoordinate[2]));
				}
			}

			else
			{
				for(int i = 0; i < vertexCount; i++)
				{
					buffer = r.ReadBytes(vertexDataLength);
					vertexCoordinate = new double[3];
					if(vertexCoordinateLength == 4)
					{
						vertexCoordinate[0] = BitConverter.ToSingle(buffer, 0); 
						vertexCoordinate[1] = BitConverter.ToSingle(buffer, 4); 
						vertexCoordinate[2] = BitConverter.ToSingle(buffer, 8); 
						pos = 12;
						// Extra properties start right after the 12 coordinate bytes.
						ReadProps(i, buffer, pos);
					}
					else if(vertexCoordinateLength == 8)
					{
						vertexCoordinate[0] = BitConverter.ToDouble(buffer, 0);
						vertexCoordinate[1] = BitConverter.ToDouble(buffer, 8);
						vertexCoordinate[2] = BitConverter.ToDouble(buffer, 16);
						pos = 24;
						ReadProps(i, buffer, pos);
					}
					dataSet.AddVertex(i, new Point3D(vertexCoordinate[0], vertexCoordinate[1], vertexCoordinate[2]));
				}
			}
		}
		/* read all props in vertex after 3 basic ones - need general property array*/
		private int ReadProps(int i, byte[] buffer, int pos)
		{
			// Walks the attribute slots in header order, advancing pos by Marshal.SizeOf of each
			// type. For float x, y, z and uchar r, g, b it stores bytes 12, 13, 14 and returns 15.
			// Only byte-typed values are stored.
			for(int j = 0; j < dataSet.vertexAttrs.Length; j++)
			{
				UniformDataArray attrs = dataSet.vertexAttrs[j];
				Type type = dataSet.vertexPropertyInfoList[j + 3].type;
				if(attrs != null && type == typeof(byte))
				{
					attrs[i] = new MveInt(buffer[pos]);
				}
				pos += System.Runtime.InteropServices.Marshal.SizeOf(type);
			}

			return pos;
		}

		/* read binary faces */
		private void ReadFacesBinary(ref StreamReader streamReader, Format format, int faceCount, int listLengthLength, int listItemLength)
		{
			BinaryReader r = new BinaryReader(streamReader.BaseStream);
			byte[] buffer;
			int cellPointCount;
			int[] pointIndex;
			byte[] itemBuffer;

			// reads faces in big endian 
			if(format == Format.binary_big_endian)
			{
				for(int i = 0; i < faceCount; i++)
				{
					// Decodes the count prefix from 1, 2 or 4 bytes; any other width leaves the
					// count at 0 and yields an empty polygon.
					buffer = r.ReadBytes(listLengthLength);
					cellPointCount = 0;
					if(listLengthLength == 1)
						cellPointCount = buffer[0];
					if(listLengthLength ==2)
						cellPointCount = BitConverter.ToUInt16(reverse2(buffer, 0), 0);
					if(listLengthLength == 4)
						cellPointCount = (int)BitConverter.ToUInt32(reverse4(buffer, 0), 0);
					pointIndex = new int[cellPointCount];
					
					// Reads all indices of the face in one block of count × item-width bytes; for
					// a uchar count of 3 and int items, that is 12 bytes.
					itemBuffer = r.ReadBytes(cellPointCount * listItemLength);
					for(int k = 0; k < cellPointCount; k++)
					{
						if(listItemLength == 2)
							pointIndex[k] = BitConverter.ToUInt16(reverse2(itemBuffer, k * listItemLength), 0);
						else if(listItemLength == 4)
							pointIndex[k] = (int)BitConverter.ToUInt32(reverse4(itemBuffer, k * listItemLength), 0);
						// Indices are checked against the declared vertex count before the face is
						// stored.
						if(pointIndex[k] < 0 || pointIndex[k] >= numberOfVertices)
						{
							exception = "Error in input file - face index is out of range of vertices.";
							throw new MveException(null);
						}
					}

					// Three-index faces are stored as Triangle and all others as Polygon, both at
					// face position i.
					if(cellPointCount == 3)
						dataSet.AddTriangle(i, new Triangle(pointIndex[0], pointIndex[1], pointIndex[2]));
					else
						dataSet.AddPolygon(i, new Polygon(pointIndex));
				}
			}

			// reads faces on little endian 
			else
			{
				for(int i = 0; i < faceCount; i++)
				{
					buffer = r.ReadBytes(listLengthLength);
					cellPointCount = 0;
					if(listLengthLength == 1)
						cellPointCount = buffer[0];
					if(listLengthLength == 2)
						cellPointCount = BitConverter.ToUInt16(buffer, 0);
					if(listLengthLength == 4)
						cellPointCount = (int)BitConverter.ToUInt32(buffer, 0);
					pointIndex = new int[cellPointCount];

					itemBuffer = r.ReadBytes(cellPointCount * listItemLength);
					for(int k = 0; k < cellPointCount; k++)
					{
						if(listItemLength == 2) 
						{
							pointIndex[k] = BitConverter.ToUInt16(itemBuffer, k * listItemLength);
						}
						else if(listItemLength == 4)
						{
							pointIndex[k] = (int)BitConverter.ToUInt32(itemBuffer, k * listItemLength);
						}
						if(pointIndex[k] < 0 || pointIndex[k] >= numberOfVertices)
						{
							exception = "Error in input file - face index is out of range of vertices.";
							throw new MveException(null);
						}
					}

					if(cellPointCount == 3)
						dataSet.AddTriangle(i, new Triangle(pointIndex[0], pointIndex[1], pointIndex[2]));
					else
						dataSet.AddPolygon(i, new Polygon(pointIndex));
				}
			}
		}

		/// <summary>
		/// Must run after ReadVertices, since it continues from the same StreamReader position and
		/// validates indices against numberOfVertices.
		/// </summary>
		private void ReadPolygons(ref StreamReader streamReader)
		{
			Polygon actualCell;					// aktualni zpracovavany vrchol
			string line;						// aktualne nacitany radek
			int ind = 0;						// index polygonu

			while((line = streamReader.ReadLine()) != null)		// cte po radcich - radky nemusi byt oddeleny presne znakem konce radku
			{
				this.actualLine++;
				line = line.Trim();

				if(line == "")
				{
					continue;
				}
				actualCell = ReadPolygon(line);
				// kontrola souboru - nesrovnatelnost bodu s vrcholy
				for(int i = 0; i < actualCell.PointCount; i++)
				{
					if(actualCell.GetPoint(i) < 0 || actualCell.GetPoint(i) >= numberOfVertices)
					{
						exception = "Error in input file on line " + this.actualLine + " - index is greater then number of vertices.";
						throw new MveException(null);
					}
				}
				dataSet.AddPolygon(ind, actualCell);
				if((++ind) == numberOfCells)		// pocet prectenych vrcholu = pocet vrcholu ze souboru
					break;
			}

			// pocet prectenych bodu se nerovna s deklarovanymi body v souboru
			if(ind != numberOfCells)
			{
				// Reached when the stream ends before numberOfCells faces have been read.
				exception = "Error in input file - number of cells and/or vertices doesn't match.";
				throw new MveException(null);
			}
		}

		
		//enum for ply formats
		private enum Format
		{
			/// <summary>
			/// Member names match the PLY format keywords compared in ReadFile.
			/// </summary>
			ascii,
			binary_big_endian,
			binary_little_endian
		}

		//enum for reading stages
		private enum ReadingStage
		{
			/// <summary>
			/// Tells the header parser which element the current property lines belong to.
			/// </summary>
			none,
			vertex,
			face
		}
	}
}
