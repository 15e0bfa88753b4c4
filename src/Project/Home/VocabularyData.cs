/*
 * Builds and serves the vocabulary word lists. The first read of VocabularyManager.Instance
 * creates the instance and runs LoadData. LoadData parses the word master text as comma-separated
 * rows into a static dictionary with one list per AlphabetData value from A to Otherwise, and each
 * list opens with a label node for its letter. GetInitials sorts each word into a list by its
 * first character. Callers such as the vocabulary book index the lists by casting 0 to 26 to
 * AlphabetData, so the enum order matters. Because isDatas is static, every caller shares, and can
 * change, the same lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Project.Common;

namespace Project.Home
{
    public class VocabularyManager
    {
        public static VocabularyManager Instance
        {
            get
            {
                if(instance == null)
                {
                	instance = new VocabularyManager();
                    // LoadData runs only on the first access; later reads return the same instance
                    // and data without reloading.
                    LoadData();
                }
                
                return instance;
            }
        }

        private static VocabularyManager instance = null;


		/// <summary>
		/// data
		/// </summary>
		public static Dictionary<VocabularyData.AlphabetData, List<VocabularyNodeNodeData>> isDatas = new Dictionary<VocabularyData.AlphabetData, List<VocabularyNodeNodeData>>();

		/// <summary>
		/// data/return
		/// </summary>
		public Dictionary<VocabularyData.AlphabetData, List<VocabularyNodeNodeData>> GetData()
		{
			return isDatas;
		}

		/// <summary>
		/// DataReading
		/// </summary>		
		private static void LoadData()
		{
			//cleanup
			isDatas.Clear();

			TextAsset text = DataManager.Instance.GetWordMaster();

			// If no word master text is available, the dictionary stays empty and no letter lists
			// exist.
			if(text)
			{
	        	//CSV
	        	List<string[]> csvDatas = new List<string[]>();
	        	
				// Reads until Peek returns -1 at the end of the text; each line is split on every
				// comma with no quote handling, so no field may itself contain a comma.
				System.IO.StringReader reader = new System.IO.StringReader(text.text);

				//deta reading
				while (reader.Peek() > -1)
				{
					//1line
					var l = reader.ReadLine();

					//カンマ区切り
					csvDatas.Add(l.Split(',',System.StringSplitOptions.None));
				}

				//preparation
				for (int i = 0; i <= (int)VocabularyData.AlphabetData.Otherwise ; i++)
				{
					VocabularyData.AlphabetData a = (VocabularyData.AlphabetData)i;
					List<VocabularyNodeNodeData> alphabetNodes = new List<VocabularyNodeNodeData>();

					//Htlist will be placed at the start of the list, so put something in it,
					//but the detailed module does not recognize it, so process it as an empty string.
					VocabularyNodeNodeData lavel = new VocabularyNodeNodeData();
					lavel.isID = 0;
					lavel.isStatus = VocabularyNodeNodeData.Status.lavel;
					// isJp holds the enum name, such as "A" or "Otherwise", which serves as the
					// list's header text.
					lavel.isJp = a.ToString();
					lavel.isEn = "";
					lavel.isEnSound = "";
					alphabetNodes.Add(lavel);

					isDatas.Add(a , alphabetNodes);
				}

				//3行目から
				for (int i = 2; i < csvDatas.Count; i++)
				{
					// Rows from the third line on must have at least four columns: 0 id, 1
					// English, 2 English sound and 3 Japanese, with an optional sixth column, 5,
					// giving the audio file name.
					VocabularyNodeNodeData data = new VocabularyNodeNodeData();

			        int isIdnum = 0;
			        // A non-numeric id leaves isIdnum at 0, because TryParse sets its out value to
			        // 0 on failure.
			        int.TryParse(csvDatas[i][0], out isIdnum); 
			        data.isID = isIdnum;
					data.isStatus = VocabularyNodeNodeData.Status.NormalOff;
					data.isEn = csvDatas[i][1];
					data.isJp = csvDatas[i][3];
					data.isEnSound = csvDatas[i][2];
					if ( 6 <= csvDatas[i].Length)
					{
						data.fileName = csvDatas[i][5];
					}

					//lined up on the list of each initial
					VocabularyData.AlphabetData alphabet = VocabularyData.GetInitials(data.isEn);
					if(alphabet != VocabularyData.AlphabetData.Non)
					{
						// Words are appended after the label in CSV row order, so each list keeps
						// the file's order.
						isDatas[alphabet].Add(data);
					}
				}
			}
		}
    }

    public class VocabularyData
    {
        /// <summary>
        /// A to Z must keep the values 0 to 25 and Otherwise must keep 26, since lists are built
        /// and read by casting those integers; Non lies outside the loaded range.
        /// </summary>
        public enum AlphabetData
        {
            A  ,
            B  ,
            C  ,
            D  ,
            E  ,
            F  ,
            G  ,
            H  ,
            I  ,
            J  ,
            K  ,
            L  ,
            M  ,
            N  ,
            O  ,
            P  ,
            Q  ,
            R  ,
            S  ,
            T  ,
            U  ,
            V  ,
            W  ,
            X  ,
            Y  ,
            Z  ,
			Otherwise,
			Non
        }

		/// <summary>
		/// 先頭を判定する。
		/// </summary>
		public static VocabularyData.AlphabetData GetInitials(string str)
        {
        	// Starts as Otherwise, so null or empty strings, and first characters other than a to
        	// z in either case, all land in Otherwise.
        	var retType = VocabularyData.AlphabetData.Otherwise;

        	if(!string.IsNullOrEmpty(str))
        	{
				string s = str.Substring(0,1);	//先頭の文字だけ切り出す

				// Lowercasing lets both cases share a list; for example, "Apple" and "apple" both
				// give A, while "3D" gives Otherwise.
				switch(s.ToLower())
				{
				case "a":
					retType = VocabularyData.AlphabetData.A;
	                break;
	            case "b":
	                retType = VocabularyData.AlphabetData.B;
	                break;
	            case "c":
	                retType = VocabularyData.AlphabetData.C;
	                break;
	            case "d":
	                retType = VocabularyData.AlphabetData.D;
	                break;
	            case "e":
	                retType = VocabularyData.AlphabetData.E;
	                break;
	            case "f":
	                retType = VocabularyData.AlphabetData.F;
	                break;
	            case "g":
	                retType = VocabularyData.AlphabetData.G;
	                break;
	            case "h":
	                retType = VocabularyData.AlphabetData.H;
	                break;
	            case "i":
	                retType = VocabularyData.AlphabetData.I;
	                break;
	            case "j":
	                retType = VocabularyData.AlphabetData.J;
	                break;
	            case "k":
	                retType = VocabularyData.AlphabetData.K;
	                break;
	            case "l":
	                retType = VocabularyData.AlphabetData.L;
	                break;
	            case "m":
	                retType = VocabularyData.AlphabetData.M;
	                break;
	            case "n":
	                retType = VocabularyData.AlphabetData.N;
	                break;
	            case "o":
	                retType = VocabularyData.AlphabetData.O;
	                break;
	            case "p":
	                retType = VocabularyData.AlphabetData.P;
	                break;
	            case "q":
	                retType = VocabularyData.AlphabetData.Q;
	                break;
	            case "r":
	                retType = VocabularyData.AlphabetData.R;
	                break;
	            case "s":
	                retType = VocabularyData.AlphabetData.S;
	                break;
	            case "t":
	                retType = VocabularyData.AlphabetData.T;
	                break;
	            case "u":
	                retType = VocabularyData.AlphabetData.U;
	                break;
	            case "v":
	                retType = VocabularyData.AlphabetData.V;
	                break;
	            case "w":
	                retType = VocabularyData.AlphabetData.W;
	                break;
	            case "x":
	                retType = VocabularyData.AlphabetData.X;
	                break;
	            case "y":
	                retType = VocabularyData.AlphabetData.Y;
	                break;
	            case "z":
	                retType = VocabularyData.AlphabetData.Z;
	                break;
				default:
					retType = VocabularyData.AlphabetData.Otherwise;
					break;
				}            	
			}

			return retType;
		}
    }
}
