using System;
using System.Windows.Forms;
using System.IO;
using System.Globalization;

using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Core;


namespace Jaldefen.Bradenor.MeshLS
{
	public class ReaderTri
	{
		private int numberOfCells = 0;
		private int numberOfVertices = 0;
		private DataSet dataSet;				// obecna datova struktura, kam se ukladaji vstupni data
		private int actualLine = 0;				// aktualne zpracovavany radek
		private string exception = null;

		public ReaderTri()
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
			byte headersRead = 2;

			try
			{
				/* cte se radek po radku - cte se pocet bunek a pocet bodu (rozmery datovych struktur) */
				while((line = sr.ReadLine()) != null)
				{
					this.actualLine++;
					line = line.Trim();
					line = line.ToUpper();

					if(line.IndexOf("NUMBER OF TRI") >= 0) 
					{
						numberOfCells = IntNumber(line);
						headersRead--;
					}
					else if(line.IndexOf("NUMBER OF VER") >= 0)
					{
						numberOfVertices = IntNumber(line);
						headersRead--;
					}

					if(headersRead == 0)
					{
						// every declared element occupies at least one byte of the file
						if(numberOfVertices < 0 || numberOfCells < 0 || (long)numberOfVertices + numberOfCells > sr.BaseStream.Length)
						{
							exception = "Invalid file format - number of triangles and/or number of vertices is out of range.";
							throw new MveException(null);
						}
						// vytvori se universal output object
						dataSet = new DataSet(numberOfVertices, numberOfCells, 0);
						break;
					}
				}

				// pocet bodu a bunek neni definovan na prislusnych radcich
				// je nemozne provest bezpecne cteni souboru
				if(headersRead != 0)
				{
					exception = "Invalid file format - can't find number of triangles and/or number of vertices.";
					throw new MveException(null);
				}

				/* cte se dale po radcich az do konce souboru */
				while((line = sr.ReadLine()) != null)
				{
					this.actualLine++;
					line = line.Trim();
					line = line.ToUpper();			// upravi se na velka pismena

					if(line == "[VERTICES]")
					{
						ReadVertices(ref sr);
					}
					else if(line == "[TRIANGLES]")
					{
						ReadTriangles(ref sr);
					}
					else if(line == "[TRIANGLES' NORMALS]")
					{
						ReadTrianglesNormals(ref sr);
					}
					else if(line == "[VERTICES' NORMALS]")
					{
						ReadVerticesNormals(ref sr);
					}
					else if(line == "[TRIANGLES' NEIGHBOURS]")
					{
						ReadTrianglesNeighbours(ref sr);
					}
				}

			}
			catch(Exception)
			{
				sr.Close();
				if(this.exception == null)
					throw new MveException("Error in input file on line " + this.actualLine + ".");		// obecny vyjimka, kterou chytne vyse nadrazena metoda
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
			char[] c = " :\t".ToCharArray();
			string[] column = line.Split(c);		// podle techto znaku rozdelovat

			return int.Parse(column[column.Length-1]);		// vrati posledni z retezce
		}

		/**
		 * cte souradnice 3D
		 * !!! pracuje pouze z posledni tri souradnicemi - plati pro format libr_tri
		 */
		private Point3D ReadPoint3D(String line)
		{
			string[] column;		// docasne pole retezcu - slozky ve vstupnim ASCII souboru
			int ind = 0;			// indexovani prace slozky
			System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
			provider.CurrencyDecimalSeparator = ".";		// prenastavi se oddelovac na tecku

			column = line.Split(" :\t".ToCharArray());
			for(int i = 0; i < column.Length; i++)
			{
				if(column[i].Trim() != "")
				{
					column[ind++] = column[i];
				}
			}
			/* plati pro soubor libr_tri */
			return new Point3D(Double.Parse(column[ind-3], provider), Double.Parse(column[ind-2], provider), Double.Parse(column[ind-1], provider));
		}	

		/**
		 * cte souradnice 3D normal
		 * !!! pracuje pouze z posledni tri souradnicemi - plati pro format libr_tri
		 */
		private Normal3D ReadNormal3D(String line)
		{
			string[] column;		// docasne pole retezcu - slozky ve vstupnim ASCII souboru
			int ind = 0;			// indexovani prace slozky
			System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
			provider.CurrencyDecimalSeparator = ".";		// prenastavi se oddelovac na tecku

			column = line.Split(" :\t".ToCharArray());
			for(int i = 0; i < column.Length; i++)
			{
				if(column[i].Trim() != "")
				{
					column[ind++] = column[i];
				}
			}
			/* plati pro soubor libr_tri */
			return new Normal3D(Double.Parse(column[ind-3], provider), Double.Parse(column[ind-2], provider), Double.Parse(column[ind-1], provider));
		}

		/**
		 * cte trojici
		 */
		private TriangleNeighbor ReadTriangleNeighbor(String line)
		{
			string[] column;		// docasne pole retezcu - slozky ve vstupnim ASCII souboru
			int ind = 0;			// indexovani prace slozky

			column = line.Split(" :\t".ToCharArray());
			for(int i = 0; i < column.Length; i++)
			{
				if(column[i].Trim() != "")
				{
					column[ind++] = column[i];
				}
			}
			// soubor tri
			return new TriangleNeighbor(Int32.Parse(column[ind-3]), Int32.Parse(column[ind-2]), Int32.Parse(column[ind-1]));
		}


		/**
		 * cte trojici
		 */
		private Triangle ReadTriangle(String line)
		{
			string[] column;		// docasne pole retezcu - slozky ve vstupnim ASCII souboru
			int ind = 0;			// indexovani prace slozky

			column = line.Split(" :\t".ToCharArray());
			for(int i = 0; i < column.Length; i++)
			{
				if(column[i].Trim() != "")
				{
					column[ind++] = column[i];
				}
			}
			// soubor tri
			return new Triangle(Int32.Parse(column[ind-3]), Int32.Parse(column[ind-2]), Int32.Parse(column[ind-1]));
		}
	
		/**
		 * cte vrcholy ze souboru tri a ulozi je do datove struktury
		 */
		private void ReadVertices(ref StreamReader streamReader)
		{
			Point3D actualVertex;					// aktualni zpracovavany vrchol
			string line;							// aktualne nacitany radek
			int ind = 0;							// index vertexu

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

		/**
		 * cte trojuhelniky ze souboru tri a ulozi je do datove struktury
		 */
		private void ReadTriangles(ref StreamReader streamReader)
		{
			Triangle actualTriangle;				// aktualni zpracovavany vrchol
			string line;							// aktualne nacitany radek
			int ind = 0;							// index trojuhelniku

			while((line = streamReader.ReadLine()) != null)		// cte po radcich - radky nemusi byt oddeleny presne znakem konce radku
			{
				this.actualLine++;
				line = line.Trim();

				if(line == "")
				{
					continue;
				}
				actualTriangle = ReadTriangle(line);
				
				// kontrola souboru - nesrovnatelnost bodu s vrcholy
				if(actualTriangle.V1 < 0 || actualTriangle.V2 < 0 || actualTriangle.V3 < 0 || actualTriangle.V1 >= numberOfVertices || actualTriangle.V2 >= numberOfVertices || actualTriangle.V3 >= numberOfVertices)
				{
					exception = "Error in input file on line " + this.actualLine + " - index is greater then number of vertices.";
					throw new MveException(null);
				}

				dataSet.AddTriangle(ind, actualTriangle);
				if((++ind) == numberOfCells)		// pocet prectenych vrcholu = pocet vrcholu ze souboru
					break;
			}
		}

		/**
		 * cte normaly trojuhelniku ze souboru tri a ulozi je do datove struktury
		 */
		private void ReadTrianglesNormals(ref StreamReader streamReader)
		{
			Normal3D actualTrianglesNormal;			// aktualni zpracovavana normala trojuhelniku
			string line;							// aktualne nacitany radek
			int ind = 0;							// index trojuhelniku

			while((line = streamReader.ReadLine()) != null)		// cte po radcich - radky nemusi byt oddeleny presne znakem konce radku
			{
				this.actualLine++;
				line = line.Trim();

				if(line == "")
				{
					continue;
				}
				actualTrianglesNormal = ReadNormal3D(line);
				dataSet.AddCellNormal(ind, actualTrianglesNormal);
				if((++ind) == numberOfCells)		// pocet prectenych vrcholu = pocet vrcholu ze souboru
					break;
			}
		}

		/**
		 * cte normaly vrcholu ze souboru tri a ulozi je do datove struktury
		 */
		private void ReadVerticesNormals(ref StreamReader streamReader)
		{
			Normal3D actualVertexNormal;				// aktualni zpracovavany vrchol
			string line;								// aktualne nacitany radek
			int ind = 0;								// index vertexu

			while((line = streamReader.ReadLine()) != null)		// cte po radcich - radky nemusi byt oddeleny presne znakem konce radku
			{
				this.actualLine++;
				line = line.Trim();

				if(line == "")
				{
					continue;
				}
				actualVertexNormal = ReadNormal3D(line);
				dataSet.AddVertexNormal(ind, actualVertexNormal);
				if((++ind) == numberOfVertices)		// pocet prectenych vrcholu = pocet vrcholu ze souboru
					break;
			}
		}

		/**
		 * cte tabulku sousedu bunek ze souboru tri a ulozi je do datove struktury
		 */
		private void ReadTrianglesNeighbours(ref StreamReader streamReader)
		{
			TriangleNeighbor actualCellNeighbors;	// aktualni trojuhelnik
			string line;							// aktualne nacitany radek
			int ind = 0;							// index trojuhelniku

			while((line = streamReader.ReadLine()) != null)		// cte po radcich - radky nemusi byt oddeleny presne znakem konce radku
			{
				this.actualLine++;
				line = line.Trim();

				if(line == "")
				{
					continue;
				}
				actualCellNeighbors = ReadTriangleNeighbor(line);

				// kontrola souboru - nesrovnatelnost bodu s vrcholy
				if(actualCellNeighbors.Neighbours[0] >= numberOfCells || actualCellNeighbors.Neighbours[1] >= numberOfCells || actualCellNeighbors.Neighbours[2] >= numberOfCells)
				{
					exception = "Error in input file on line " + this.actualLine + " - index is greater then number of vertices.";
					throw new MveException(null);
				}
				dataSet.AddTriangleNeighbours(ind, actualCellNeighbors);
				if((++ind) == numberOfCells)		// pocet prectenych vrcholu = pocet vrcholu ze souboru
					break;
			}
		}
	}
}
