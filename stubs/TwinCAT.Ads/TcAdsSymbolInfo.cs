// Stand-in for Beckhoff's TwinCAT.Ads library (not served here): symbol information and the
// symbol table loader, read from the stand-in device's table (AdsDevice).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TwinCAT.Ads
{
    public interface ITcAdsSymbol
    {
        string Name { get; }
        string Type { get; }
        AdsDatatypeId Datatype { get; }
        int Size { get; }
        string Comment { get; }
        long IndexGroup { get; }
        long IndexOffset { get; }
    }

    public class TcAdsSymbolInfo : ITcAdsSymbol
    {
        internal readonly List<TcAdsSymbolInfo> SubSymbols = new List<TcAdsSymbolInfo>();

        internal TcAdsSymbolInfo(ITcAdsSymbol symbol)
        {
            Name = symbol.Name;
            Type = symbol.Type;
            Datatype = symbol.Datatype;
            Size = symbol.Size;
            Comment = symbol.Comment;
            IndexGroup = symbol.IndexGroup;
            IndexOffset = symbol.IndexOffset;
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public AdsDatatypeId Datatype { get; private set; }
        public int Size { get; private set; }
        public string Comment { get; private set; }
        public long IndexGroup { get; private set; }
        public long IndexOffset { get; private set; }

        /// <summary>The next symbol on the same level, or null.</summary>
        public TcAdsSymbolInfo NextSymbol { get; internal set; }

        public TcAdsSymbolInfo FirstSubSymbol
        {
            get { return SubSymbols.Count > 0 ? SubSymbols[0] : null; }
        }

        public int SubSymbolCount
        {
            get { return SubSymbols.Count; }
        }
    }

    public class TcAdsSymbolInfoCollection : ReadOnlyCollection<TcAdsSymbolInfo>
    {
        internal TcAdsSymbolInfoCollection(IList<TcAdsSymbolInfo> symbols)
            : base(symbols)
        { }
    }

    /// <summary>
    /// A copy of the device's symbol table, read when created and again on forceReload. Members
    /// hang under their variable; the top level lists the others.
    /// </summary>
    public class TcAdsSymbolInfoLoader : IEnumerable
    {
        private List<TcAdsSymbolInfo> all;
        private List<TcAdsSymbolInfo> roots;

        internal TcAdsSymbolInfoLoader()
        {
            Load();
        }

        private void Load()
        {
            all = new List<TcAdsSymbolInfo>();
            roots = new List<TcAdsSymbolInfo>();
            Dictionary<ITcAdsSymbol, TcAdsSymbolInfo> infos = new Dictionary<ITcAdsSymbol, TcAdsSymbolInfo>();
            foreach (AdsDevice.Variable v in AdsDevice.Symbols())
            {
                TcAdsSymbolInfo info = new TcAdsSymbolInfo(v);
                List<TcAdsSymbolInfo> level = v.Parent == null ? roots : infos[v.Parent].SubSymbols;
                if (level.Count > 0)
                    level[level.Count - 1].NextSymbol = info;
                level.Add(info);
                infos.Add(v, info);
                all.Add(info);
            }
        }

        /// <summary>The symbol of that name, in any case, or null.</summary>
        public TcAdsSymbolInfo FindSymbol(string name)
        {
            return all.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public TcAdsSymbolInfo GetFirstSymbol(bool forceReload)
        {
            if (forceReload)
                Load();
            return roots.Count > 0 ? roots[0] : null;
        }

        public int GetSymbolCount(bool forceReload)
        {
            if (forceReload)
                Load();
            return roots.Count;
        }

        public TcAdsSymbolInfoCollection GetSymbols(bool forceReload)
        {
            if (forceReload)
                Load();
            return new TcAdsSymbolInfoCollection(roots);
        }

        public IEnumerator GetEnumerator()
        {
            return roots.GetEnumerator();
        }
    }
}
