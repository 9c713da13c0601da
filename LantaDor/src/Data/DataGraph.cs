/*
 * Holds graph data as one X series and several Y series in parallel lists indexed by point, and
 * GraphDataXY.GetGraphDataList joins them into GraphDataFormat rows. Each point carries a numeric
 * value, a string form and an object form. Only X points carry step, total step and cycle numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LantaDor.Data
{
    public class DataGraph
    {
        public DataGraph()
        { 
        
        }
    }

    public class GraphDataFormat
    {
        public uint Step { get; set; }
        public uint TotalStep { get; set; }
        public uint Cycle { get; set; }
        public double XData { get; set; }
        public double YData { get; set; }

		public string XDataStr { get; set; }
		public string YDataStr { get; set; }

		public object XDataObj { get; set; }
		public object YDataObj { get; set; }
	}

    public class GraphDataList : List<GraphDataFormat>
    {
    }

    public class GraphDataFormatX
    {
        public uint Step { get; set; }
        public uint TotalStep { get; set; }
        public uint Cycle { get; set; }
        public double Data { get; set; }
		public string DataStr { get; set; }
		public object DataObj { get; set; }
	}

	/// <summary>
	/// A Y point has no step or cycle; those come from the X point at the same index.
	/// </summary>
	public class GraphDataFormatY
	{
		public bool Valid { get; set; }
		public double Data { get; set; }
		public string DataStr { get; set; }
		public object DataObj { get; set; }
	}


	public class GraphDataX
    {
		public string AxisName { get; set; }
        public List<GraphDataFormatX> DataList { get; set; }

        public GraphDataX(string name)
        {
            AxisName = name;
            DataList = new List<GraphDataFormatX>();
        }
    }

    public class GraphDataY
	{
		public string AxisName { get; set; }
		public List<GraphDataFormatY> DataList { get; set; }

		public GraphDataY(string name)
		{
			AxisName = name;
			DataList = new List<GraphDataFormatY>();
		}
	}

	public class GraphDataXY
    {
        public GraphDataX DataX { get; set; }
        public List<GraphDataY> DataYList { get; set; }
        public GraphDataXY()
        {
            DataYList = new List<GraphDataY>();
        }

        /// <summary>
        /// Returns null when idx is past the last Y series; otherwise it returns one row per X
        /// point, pairing X[i] with point i of Y series idx. The Y series needs at least as many
        /// points as X, and extra Y points are ignored; e.g. 3 X points with idx 1 give 3 rows from
        /// DataYList[1][0..2].
        /// </summary>
        public GraphDataList GetGraphDataList(int idx)
        {
            if (idx >= DataYList.Count)
            {
                return null;
            }

            GraphDataList gdl = new GraphDataList();
            for (int i = 0; i < DataX.DataList.Count; i++)
            {
                GraphDataFormat gdf = new GraphDataFormat();
                gdf.Step = DataX.DataList[i].Step;
                gdf.TotalStep = DataX.DataList[i].TotalStep;
                gdf.Cycle = DataX.DataList[i].Cycle;
                gdf.XData = DataX.DataList[i].Data;
				gdf.XDataStr = DataX.DataList[i].DataStr;
				gdf.XDataObj = DataX.DataList[i].DataObj;
				// Valid is not copied, so a row built from an invalid Y point looks like any other
				// row.
				gdf.YData = DataYList[idx].DataList[i].Data;
				gdf.YDataObj = DataYList[idx].DataList[i].DataObj;
				gdf.YDataStr = DataYList[idx].DataList[i].DataStr;

				gdl.Add(gdf);
            }

            return gdl;
        }

    }




}
