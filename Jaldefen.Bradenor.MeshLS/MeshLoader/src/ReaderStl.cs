using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Globalization;

using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Core;


namespace Jaldefen.Bradenor.MeshLS
{
	public class ReaderStl
	{
		private int numberOfCells = 0;
		private int numberOfVertices = 0;
		private DataSet dataSet;					// obecna datova struktura, kam se ukladaji vstupni data
		private ArrayList cellNormalsArray = new ArrayList();		// neni velikostne definovano, slouzi pouze jako kontejner
		private ArrayList cellArray = new ArrayList();
		/* coz neni rozumne, jelikoz si musim pamatovat all body  */
		private Hashtable verticesHash = new Hashtable();
		private int actualLine = 0;					// aktualne zpracovavany radek

		public ReaderStl()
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
			int cellRead = 0;

			try
			{
				/* cte se radek po radku */
				while((line = sr.ReadLine()) != null)
				{
					this.actualLine++;
					line = line.Trim();
					line = line.ToUpper();

					if(line.StartsWith("FACET NORMAL"))
					{
						cellNormalsArray.Add(ReadNormal3D(line));
					}
					else if(line.StartsWith("OUTER LOOP"))
					{
						cellRead++;
						ReadTriangleVertex(ref sr);
					}
				}
			}
			catch
			{
				sr.Close();
				throw new MveException("Error in input file on line " + actualLine + ".");		// obecny vyjimka, kterou chytne vyse nadrazena metoda
			}
			sr.Close();

			// oriznuti arraylist containeru
			cellNormalsArray.TrimToSize();
			// nastaveni - pocet cell vcetne normal a pocet trojuhelniku se musi shodovat
			numberOfCells = cellNormalsArray.Count;

			/* kontrola vstupniho souboru - pocet bunek se nerovna s poctem normal v bunkach */
			if(numberOfCells != cellRead)
			{
				sr.Close();
				throw new MveException("Error in input file - different number of triangles and triangles normals.");
			}

			dataSet = new DataSet(numberOfVertices, numberOfCells, 0);
			try
			{
				writeDataToDataSet();		// uzlozi se data do datove struktury universal DataSet
			}
			catch
			{
				sr.Close();
				throw new MveException("Unexpected error in input file. Check input file structure.");	// obecny vyjimka, kterou chytne vyse nadrazena metoda
			}
			return dataSet;
		}

		/**
		 * cte souradnice 3D
		 * !!! pracuje pouze z posledni tri souradnicemi - plati pro libr_tri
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
		 * cte cast bunky definovane jako trojuhelnik
		 */
		private void ReadTriangleVertex(ref StreamReader streamReader)
		{
			Point3D vertex1, vertex2, vertex3;
			Triangle triangle;

			string line = streamReader.ReadLine().Trim();				// radek prvniho itemu
			this.actualLine++;
			vertex1 = ReadPoint3D(line);

			line = streamReader.ReadLine().Trim();				// radek druheho itemu 
			this.actualLine++;
			vertex2 = ReadPoint3D(line);

			line = streamReader.ReadLine().Trim();				// radek treti itemu
			this.actualLine++;
			vertex3 = ReadPoint3D(line);

			triangle = StoreVertexAndGetTriangle(vertex1, vertex2, vertex3);		// zaloha vrcholu a zjisteni jejich indexu
			// ulozeni trojuhelniku
			cellArray.Add(triangle);
		}

		/**
		 * ulozi aktualni bod do hastable hash, pokud jiz je ulozen dosadi jeho index
		 * vrati trojici indexu vertexu, ktere tvori vstupni trojuhelnik
		 */
		private Triangle StoreVertexAndGetTriangle(Point3D vertex1, Point3D vertex2, Point3D vertex3)
		{
			Triangle actualTriangle = new Triangle(0, 0, 0);
			/* pokud atribut numberOfVertices je 0 povazuje se to za zacatek ukladani, shodne vrcholy prvniho trojuhelniku jdou pres hash nize */
			if(numberOfVertices == 0 && !vertex1.Equals(vertex2) && !vertex1.Equals(vertex3) && !vertex2.Equals(vertex3))
			{
				/* do hash se ulozi vsechny vrcholy a nastavi se jimi index v tom poradi, v jakem prisly */
				verticesHash.Add(vertex1, 0);
				verticesHash.Add(vertex2, 1);
				verticesHash.Add(vertex3, 2);
				/* atribut numberOfVertices se inicializuje  */
				numberOfVertices = 3;
				/* trojici indexu vertexu, ktere vytvari trojuhelnik se nastavi foramtem, ve kterem prisly vertexy ve vstupnim souboru */
				actualTriangle.V1 = 0;
				actualTriangle.V2 = 1;
				actualTriangle.V3 = 2;
				return actualTriangle;
			}
			else
			{
				/* pokud aktualni vertex jiz byl ulozen, tj. je v rash */
				if(verticesHash.ContainsKey(vertex1))
				{
					/* bere se jeho index */
					actualTriangle.V1 = (int)verticesHash[vertex1];
				}
				else
				{
					/* pokud jeste ne, ulozi se do hash s aktualnim atributem NumberOfVertices */
					verticesHash.Add(vertex1, numberOfVertices);
					/* trojici indexu vertexu, ktere vytvari trojuhelnik se nastavi foramtem, ve kterem prisly vertexy ve vstupnim souboru */
					actualTriangle.V1 = numberOfVertices;
					/* kazdym ulozenim noveho vertexu se zvetsi o jednu atribut numberOfVertices */
					numberOfVertices++;
				}
				
				/* stejna cinnost pro druhy vrchol trojuhelnika */
				if(verticesHash.ContainsKey(vertex2))
				{
					actualTriangle.V2 = (int)verticesHash[vertex2];
				}
				else
				{
					verticesHash.Add(vertex2, numberOfVertices);
					actualTriangle.V2 = numberOfVertices;
					numberOfVertices++;
				}
				
				/* stejna cinnost pro treti vrchol trojuhelnika */
				if(verticesHash.ContainsKey(vertex3))
				{
					actualTriangle.V3 = (int)verticesHash[vertex3];
				}
				else
				{
					verticesHash.Add(vertex3, numberOfVertices);
					actualTriangle.V3 = numberOfVertices;
					numberOfVertices++;
				}

				return actualTriangle;
			}
		}

		/**
		 * s vyuzitim ulozenych jednotlivosti, ulozi je do spolecne datove struk. universal DataSet
		 */
		private void writeDataToDataSet()
		{
			int iterKeys = 0;		// index praci iterace pro vrcholy

			/* do datove structrury dataset se postupne ukladaji vrcholy */
			/* foreach auto-iteruje pres prvky, ktererymi jsou vrcholy */
			/* iterace je nutna, jelikoz je treba indexu z dalsiho hash, protoze je jen konecny pocet, foreach se zastavi - nenastane pad programu */
			foreach(Point3D vertex in verticesHash.Keys)
			{
				dataSet.AddVertex((int)verticesHash[vertex], vertex);		// index se bere primo z datove strukture
			}

			/* stejna situace pro normaly bunek */
			/* nemusejia se pouzit specifickjsi data nez Normal3D, jelikoz se necte z ascii, kde se musi urcit konkretni promenna */
			iterKeys = 0;
			// iteruje pres celou array
			foreach(Normal3D cellNormal in cellNormalsArray)
			{
				dataSet.AddCellNormal(iterKeys, cellNormal);
				iterKeys++;
			}

			/* stejna situace pro bunky - trojuhelniky */
			/* nemusejia se pouzit specifickjsi data Triangle, jelikoz se necte z ascii, kde se musi urcit konkretni promenna */
			iterKeys = 0;
			// iteruje pres celou array
			foreach(Triangle cell in cellArray)
			{
				dataSet.AddTriangle(iterKeys, cell);
				iterKeys++;
			}
		}
	}
}
