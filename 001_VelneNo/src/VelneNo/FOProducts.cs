/*
 * Reads a binary product file of kinds, products and price-limit ladders into memory, links them
 * together and answers lookups by product ID, index or kind name. The file starts with a text
 * header of three newline-terminated decimal counts, followed by three blocks of fixed-length
 * records. A full load replaces all lists, while the night-session load merges new records into
 * what is already held. Both loaders drop kinds that end up with no products, rebuild the kind
 * index, attach limit ladders to products, and then call MakeHotYMData. Industry and stock-name
 * data can be attached to kinds afterwards through either SetIndustryData overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

namespace VelneNo
{
    public class FOProducts
    {
        /// <summary>
        /// Kind records; positions in this list are what _kindsIdx and every product's KindIdx
        /// point to, so the list and both indexes must be rebuilt together whenever kinds are
        /// removed.
        /// </summary>
        private readonly List<PushI011> _kinds = new List<PushI011>();
        /// <summary>
        /// Product records in file order; positions here are the values stored in _productsIdx and
        /// accepted by ProductDetail(int).
        /// </summary>
        private readonly List<PushI010> _products = new List<PushI010>();
        /// <summary>
        /// Limit-ladder records keyed by product ID; when an ID repeats, the later record replaces
        /// the earlier one.
        /// </summary>
        private readonly Dictionary<string, PushI012> _upDnInformationCollection = new Dictionary<string, PushI012>();

        /// <summary>
        /// Maps a trimmed kind ID to its position in _kinds; it is cleared and refilled after kinds
        /// with no products are pruned.
        /// </summary>
        private readonly Dictionary<string, int> _kindsIdx = new Dictionary<string, int>();
        /// <summary>
        /// Maps a trimmed product ID to its position in _products; a duplicate ID in a full load
        /// throws, and the loader turns that into -9.
        /// </summary>
        private readonly Dictionary<string, int> _productsIdx = new Dictionary<string, int>();

        /// <summary>
        /// Fixed record sizes in bytes, used both to check the file length and to read each record;
        /// each one must equal the sum of the field widths its read loop consumes.
        /// </summary>
        private readonly int i011Len = 71;
        private readonly int i010Len = 36;
        private readonly int i012Len = 226;
        /// <summary>
        /// Number of ladder entries per side; the 226-byte I012 size assumes 20 entries of 5 bytes
        /// on each side, so changing this alone breaks the length check.
        /// </summary>
        const int LevelMax = 20;
        /// <summary>
        /// Code page 950 (Big5) is used only for kind names; all other text fields are read as
        /// ASCII.
        /// </summary>
        private readonly Encoding _big5Encoder = Encoding.GetEncoding(950);
        private readonly ASCIIEncoding _asciiEncoder = new ASCIIEncoding();

        public int Count
        {
            get
            {
                return _products.Count;
            }
        }

        public int KindCount
        {
            get
            {
                return _kinds.Count;
            }
        }

        /// <summary>
        /// Runs only the header and length checks of a full load without changing any loaded data;
        /// returns 0 on success, or the same -1 or -2 codes as LoadFromDataFile.
        /// </summary>
        public int VerifyDataFile(string fn)
        {
            return LoadFromDataFile(fn, true);
        }

        /// <summary>
        /// Replaces all kinds, products and ladders with the file's contents and returns 0 on
        /// success, -1 if the file has fewer than 16 bytes, -2 for a bad header or length mismatch,
        /// and -9 if reading or linking throws. FileInfo and OpenRead run outside the try block, so
        /// a missing file throws to the caller.
        /// </summary>
        public int LoadFromDataFile(string fn, bool verifyOnly = false)
        {
            FileStream fd;
            BinaryReader fh;

            long fd_Length = new FileInfo(fn).Length;
            fd = File.OpenRead(fn);
            fh = new BinaryReader(fd);

            try
            {
                fh.BaseStream.Position = 0;
                // The header must fit in the first 16 bytes; if the three counts and their
                // newlines need more, the third newline is never found and -2 is returned.
                byte[] bf = fh.ReadBytes(16);
                if (bf.Length < 16)
                {
                    fd.Close();
                    return -1;
                }
                // Scans for the first three newline bytes (10); every other byte before the third
                // must be an ASCII digit (48 to 57), otherwise the header is rejected.
                int i, first_of_10 = -1, second_of_10 = -1, third_of_10 = -1;
                int len1;
                for (i = 0; i < 16; i++)
                {
                    SByte b = (SByte)bf[i];
                    if (b == 10)
                    {
                        if (first_of_10 < 0)
                            first_of_10 = i;
                        else if (second_of_10 < 0)
                        {
                            second_of_10 = i;
                        }
                        else if (third_of_10 < 0)
                        {
                            third_of_10 = i;
                            break;
                        }
                    }
                    else
                    {
                        if (b < 48 || b > 57)
                        {
                            fd.Close();
                            return -2;
                        }
                    }
                }
                if (first_of_10 < 0 || second_of_10 < 0 || third_of_10 < 0)
                {
                    fd.Close();
                    return -2;
                }
                // The first count may be empty (first_of_10 is 0, giving n1 = 0), but the second
                // must have 1 to 5 digits; the third count's width is limited only by the 16-byte
                // window.
                len1 = second_of_10 - first_of_10 - 1;
                if (first_of_10 > 5 || len1 > 5 || len1 <= 0)
                {
                    fd.Close();
                    return -2;
                }
                int n1, n2, n3;
                // Builds each count from its ASCII digits; for the header "3\n12\n5\n", n1 = 3, n2
                // = 12 and n3 = 5, and third_of_10 is 6.
                n1 = 0;
                for (i = 0; i < first_of_10; i++)
                    n1 = n1 * 10 + (bf[i] - 48);

                n2 = 0;
                for (i = first_of_10 + 1; i < second_of_10; i++)
                    n2 = n2 * 10 + (bf[i] - 48);

                n3 = 0;
                for (i = second_of_10 + 1; i < third_of_10; i++)
                    n3 = n3 * 10 + (bf[i] - 48);
                // The file length must equal the header plus all records exactly; for the example
                // header, 7 + 3*71 + 12*36 + 5*226 = 1782 bytes, and any other length returns -2.
                fd_Length = fd_Length - third_of_10 - 1;
                fd_Length = fd_Length - n1 * i011Len;
                fd_Length = fd_Length - n2 * i010Len;
                fd_Length = fd_Length - n3 * i012Len;
                if (fd_Length != 0)
                {
                    fd.Close();
                    return -2;
                }
                if(verifyOnly)
                {
                    fd.Close();
                    return 0;
                }

                // Jumps past the header, since the scan above may have stopped partway through the
                // first 16 bytes.
                fh.BaseStream.Position = third_of_10 + 1;

                _kinds.Clear();
                _kindsIdx.Clear();
                for (i = 0; i < n1; i++)
                {
                    byte[] bf2 = fh.ReadBytes(i011Len);
                    int pos = 0;
                    var l_kind = new PushI011();
                    l_kind.MarketType = (char)bf2[pos]; pos += 1;
                    // Text fields here are each followed by one byte that is skipped (pos advances
                    // by width + 1), which is how 71 bytes are reached. Multi-byte numbers use
                    // BitConverter, so they are read in the host's byte order.
                    l_kind.KindID = _asciiEncoder.GetString(bf2, pos, 4).Trim(); pos += 5;
                    l_kind.Name = _big5Encoder.GetString(bf2, pos, 30).Trim(); pos += 31;
                    l_kind.StockID = _asciiEncoder.GetString(bf2, pos, 6).Trim(); pos += 7;
                    l_kind.SubType = (char)bf2[pos]; pos += 1;
                    l_kind.ContractSize = BitConverter.ToInt64(bf2, pos); pos += 8;
                    l_kind.StatusCode = (char)bf2[pos]; pos += 1;
                    l_kind.Currency = (char)bf2[pos]; pos += 1;
                    l_kind.DecimalLocate = (char)bf2[pos]; pos += 1;
                    l_kind.StrikePriceDecimalLocate = (char)bf2[pos]; pos += 1;
                    l_kind.AcceptQuoteFlag = (char)bf2[pos]; pos += 1;
                    l_kind.BeginDate = _asciiEncoder.GetString(bf2, pos, 8).Trim(); pos += 9;
                    l_kind.BlockTradeFlag = (char)bf2[pos]; pos += 1;
                    l_kind.ExpiryType = (char)bf2[pos]; pos += 1;
                    l_kind.UnderlyingType = (char)bf2[pos]; pos += 1;
                    l_kind.MarketCloseGroup = (char)bf2[pos];
                    // Index is provisional; it is rewritten after kinds with no products are
                    // removed.
                    l_kind.Index = i;
                    l_kind.StockName = "";
                    l_kind.IndustryGroup = 0;
                    l_kind.IndustryName = "";

                    _kinds.Add(l_kind);
                    // A repeated kind ID throws here, and the catch block turns this into -9.
                    _kindsIdx.Add(l_kind.KindID, i);
                }

                _products.Clear();
                _productsIdx.Clear();
                for (i = 0; i < n2; i++)
                {
                    byte[] bf2 = fh.ReadBytes(i010Len);
                    int pos = 0;
                    var ppi010 = new PushI010();
                    ppi010.MarketType = (char)bf2[pos]; pos += 1;
                    ppi010.Version = (char)bf2[pos]; pos += 1;
                    // The product ID occupies 10 bytes plus one skipped byte; the remaining fields
                    // follow without gaps, giving 36 bytes in total.
                    ppi010.ProdID = _asciiEncoder.GetString(bf2, pos, 10).Trim(); pos += 11;
                    ppi010.ReferencePrice = BitConverter.ToInt32(bf2, pos); pos += 4;
                    ppi010.ProdKind = (char)bf2[pos]; pos += 1;
                    ppi010.DecimalLocate = (char)bf2[pos]; pos += 1;
                    ppi010.StrikePriceDecimalLocate = (char)bf2[pos]; pos += 1;
                    ppi010.BeginDate = BitConverter.ToInt32(bf2, pos); pos += 4;
                    ppi010.EndDate = BitConverter.ToInt32(bf2, pos); pos += 4;
                    ppi010.FlowGroup = (char)bf2[pos]; pos += 1;
                    ppi010.DeviveryDate = BitConverter.ToInt32(bf2, pos); pos += 4;
                    ppi010.DynamicBanding = (char)bf2[pos]; pos += 1;
                    ppi010.UpLimitLevel = (int)bf2[pos]; pos += 1;
                    ppi010.DownLimitLevel = (int)bf2[pos];
                    ppi010.Index = i;

                    _products.Add(ppi010);

                    // A product is linked to a kind by the first three characters of its ID, so
                    // only kinds whose trimmed ID is exactly those three characters match. An ID
                    // shorter than three characters throws, which ends the load with -9.
                    String kindId = ppi010.ProdID.Substring(0, 3);
                    if (_kindsIdx.ContainsKey(kindId))
                    {
                        int idx = _kindsIdx[kindId];
                        ppi010.KindIdx = idx;
                        // ProductCnt decides which kinds survive the pruning step after all
                        // records are read.
                        _kinds[idx].ProductCnt++;
                    }

                    _productsIdx.Add(ppi010.ProdID, i);
                }
                _upDnInformationCollection.Clear();
                for (i = 0; i < n3; i++)
                {
                    byte[] bf2 = fh.ReadBytes(i012Len);
                    int pos = 0;
                    var pp = new PushI012();
                    pp.MarketType = (char)bf2[pos]; pos += 1;
                    pp.PkgTime = BitConverter.ToInt64(bf2, pos); pos += 8;
                    pp.SeqNo = BitConverter.ToInt32(bf2, pos); pos += 4;
                    pp.Version = (char)bf2[pos]; pos += 1;
                    // Unlike the other record types, the product ID here has no trailing skipped
                    // byte. Each ladder is a count byte followed by 20 entries of one level byte
                    // and a 4-byte price: 1+8+4+1+10 + 1+100 + 1+100 = 226.
                    pp.ProdID = _asciiEncoder.GetString(bf2, pos, 10).Trim(); pos += 10;
                    pp.UpLevelCount = (char)bf2[pos]; pos += 1;
                    for (int j = 0; j < LevelMax; j++)
                    {
                        var l = new PushI012Level();
                        l.Level = (char)bf2[pos]; pos += 1;
                        l.Price = BitConverter.ToInt32(bf2, pos); pos += 4;
                        pp.UpLevel[j] = l;
                    }

                    pp.DnLevelCount = (char)bf2[pos]; pos += 1;
                    for (int j = 0; j < LevelMax; j++)
                    {
                        var l = new PushI012Level();
                        l.Level = (char)bf2[pos]; pos += 1;
                        l.Price = BitConverter.ToInt32(bf2, pos); pos += 4;
                        pp.DnLevel[j] = l;
                    }
                    if (!_upDnInformationCollection.ContainsKey(pp.ProdID))
                        _upDnInformationCollection.Add(pp.ProdID, pp);
                    else
                        _upDnInformationCollection[pp.ProdID] = pp;
                }
                fd.Close();
                fd = null;
                // Walks backwards so that RemoveAt does not shift the positions of kinds not yet
                // checked.
                for (i = n1 - 1; i >= 0; i--)
                {
                    if(_kinds[i].ProductCnt == 0)
                        _kinds.RemoveAt(i);
                }
                // Positions changed after pruning, so the index and each kind's Index are rebuilt
                // from scratch.
                _kindsIdx.Clear();
                n1 = _kinds.Count;
                for (i = 0; i < n1; i++)
                {
                    _kindsIdx.Add(_kinds[i].KindID, i);
                    _kinds[i].Index = i;
                }

                // Re-resolves KindIdx against the pruned list. A product whose prefix matches no
                // kind keeps its default KindIdx of 0.
                for (i = 0; i < n2; i++)
                {
                    var l = _products[i];
                    String kindId = l.ProdID.Substring(0, 3);
                    if (_kindsIdx.ContainsKey(kindId))
                    {
                        l.KindIdx = _kindsIdx[kindId];
                    }
                    PushI012 ppi012;
                    if (_upDnInformationCollection.TryGetValue(l.ProdID, out ppi012))
                    {
                        // The product takes the ladder arrays by reference, so both it and the
                        // I012 record hold the same array objects.
                        l.UpLimitLevels = ppi012.UpLevel;
                        l.DnLimitLevels = ppi012.DnLevel;
                        l.MaxUpLimitCount = ppi012.UpLevelCount;
                        l.MaxDnLimitCount = ppi012.DnLevelCount;
                    }
                }
            }
            catch
            {
                fd.Close();
                return -9;
            }

            // Runs after the stream is closed and outside the try block, so a failure here is
            // reported as -9 through its own return value.
            if (MakeHotYMData() == false)
                return -9;
            else
                return 0;
        }

        /// <summary>
        /// Reads the same file format as LoadFromDataFile but merges it into the loaded data
        /// instead of replacing it. Kinds already present are kept and the new record is discarded,
        /// products already present only take the new ReferencePrice, and new records of both types
        /// are appended. Return codes match the full load.
        /// </summary>
        public int LoadFromDataFile_NightSession(string fn, bool verifyOnly = false)
        {
            FileStream fd;
            BinaryReader fh;

            long fd_Length = new FileInfo(fn).Length;
            fd = File.OpenRead(fn);
            fh = new BinaryReader(fd);

            try
            {
                fh.BaseStream.Position = 0;
                byte[] bf = fh.ReadBytes(16);
                if (bf.Length < 16)
                {
                    fd.Close();
                    return -1;
                }
                int i, first_of_10 = -1, second_of_10 = -1, third_of_10 = -1;
                int len1;
                for (i = 0; i < 16; i++)
                {
                    SByte b = (SByte)bf[i];
                    if (b == 10)
                    {
                        if (first_of_10 < 0)
                            first_of_10 = i;
                        else if (second_of_10 < 0)
                        {
                            second_of_10 = i;
                        }
                        else if (third_of_10 < 0)
                        {
                            third_of_10 = i;
                            break;
                        }
                    }
                    else
                    {
                        if (b < 48 || b > 57)
                        {
                            fd.Close();
                            return -2;
                        }
                    }
                }
                if (first_of_10 < 0 || second_of_10 < 0 || third_of_10 < 0)
                {
                    fd.Close();
                    return -2;
                }
                len1 = second_of_10 - first_of_10 - 1;
                if (first_of_10 > 5 || len1 > 5 || len1 <= 0)
                {
                    fd.Close();
                    return -2;
                }
                int n1, n2, n3;
                n1 = 0;
                for (i = 0; i < first_of_10; i++)
                    n1 = n1 * 10 + (bf[i] - 48);

                n2 = 0;
                for (i = first_of_10 + 1; i < second_of_10; i++)
                    n2 = n2 * 10 + (bf[i] - 48);

                n3 = 0;
                for (i = second_of_10 + 1; i < third_of_10; i++)
                    n3 = n3 * 10 + (bf[i] - 48);
                fd_Length = fd_Length - third_of_10 - 1;
                fd_Length = fd_Length - n1 * i011Len;
                fd_Length = fd_Length - n2 * i010Len;
                fd_Length = fd_Length - n3 * i012Len;
                if (fd_Length != 0)
                {
                    fd.Close();
                    return -2;
                }
                if (verifyOnly)
                {
                    fd.Close();
                    return 0;
                }

                fh.BaseStream.Position = third_of_10 + 1;

                // ss is the next free position in _kinds, so appended kinds get indexes that
                // continue after the existing ones.
                int ss = _kinds.Count;
                for (i = 0; i < n1; i++)
                {
                    byte[] bf2 = fh.ReadBytes(i011Len);
                    int pos = 0;
                    var l_kind = new PushI011();
                    l_kind.MarketType = (char)bf2[pos]; pos += 1;
                    l_kind.KindID = _asciiEncoder.GetString(bf2, pos, 4).Trim(); pos += 5;
                    l_kind.Name = _big5Encoder.GetString(bf2, pos, 30).Trim(); pos += 31;
                    l_kind.StockID = _asciiEncoder.GetString(bf2, pos, 6).Trim(); pos += 7;
                    l_kind.SubType = (char)bf2[pos]; pos += 1;
                    l_kind.ContractSize = BitConverter.ToInt64(bf2, pos); pos += 8;
                    l_kind.StatusCode = (char)bf2[pos]; pos += 1;
                    l_kind.Currency = (char)bf2[pos]; pos += 1;
                    l_kind.DecimalLocate = (char)bf2[pos]; pos += 1;
                    l_kind.StrikePriceDecimalLocate = (char)bf2[pos]; pos += 1;
                    l_kind.AcceptQuoteFlag = (char)bf2[pos]; pos += 1;
                    l_kind.BeginDate = _asciiEncoder.GetString(bf2, pos, 8).Trim(); pos += 9;
                    l_kind.BlockTradeFlag = (char)bf2[pos]; pos += 1;
                    l_kind.ExpiryType = (char)bf2[pos]; pos += 1;
                    l_kind.UnderlyingType = (char)bf2[pos]; pos += 1;
                    l_kind.MarketCloseGroup = (char)bf2[pos]; pos += 1;
                    l_kind.Index = i;
                    l_kind.StockName = "";
                    l_kind.IndustryGroup = 0;
                    l_kind.IndustryName = "";
                    // An existing kind ID causes the whole new kind record to be ignored, so the
                    // older kind's fields stay unchanged.
                    if (_kindsIdx.ContainsKey(l_kind.KindID))
                    {
                        continue;
                    }
                    else
                    {
                        l_kind.Index = ss;
                        _kinds.Add(l_kind);
                        _kindsIdx.Add(l_kind.KindID, ss);
                        ss++;
                    }
                }

                // profs is the next free position in _products and becomes the _productsIdx value
                // for each appended product.
                int profs = _products.Count;
                for (i = 0; i < n2; i++)
                {
                    byte[] bf2 = fh.ReadBytes(i010Len);
                    int pos = 0;
                    var ppi010 = new PushI010();
                    ppi010.MarketType = (char)bf2[pos]; pos += 1;
                    ppi010.Version = (char)bf2[pos]; pos += 1;
                    ppi010.ProdID = _asciiEncoder.GetString(bf2, pos, 10).Trim(); pos += 11;
                    ppi010.ReferencePrice = BitConverter.ToInt32(bf2, pos); pos += 4;
                    ppi010.ProdKind = (char)bf2[pos]; pos += 1;
                    ppi010.DecimalLocate = (char)bf2[pos]; pos += 1;
                    ppi010.StrikePriceDecimalLocate = (char)bf2[pos]; pos += 1;
                    ppi010.BeginDate = BitConverter.ToInt32(bf2, pos); pos += 4;
                    ppi010.EndDate = BitConverter.ToInt32(bf2, pos); pos += 4;
                    ppi010.FlowGroup = (char)bf2[pos]; pos += 1;
                    ppi010.DeviveryDate = BitConverter.ToInt32(bf2, pos); pos += 4;
                    ppi010.DynamicBanding = (char)bf2[pos]; pos += 1;
                    ppi010.UpLimitLevel = (int)bf2[pos]; pos += 1;
                    ppi010.DownLimitLevel = (int)bf2[pos];
                    ppi010.Index = i;

                    // For an existing product, only the reference price is copied onto the stored
                    // record; the newly read record is dropped and the kind's ProductCnt is not
                    // incremented again.
                    if (_productsIdx.ContainsKey(ppi010.ProdID))
                    {
                        PushI010 l = _products.ElementAt(_productsIdx[ppi010.ProdID]);
                        l.ReferencePrice = ppi010.ReferencePrice;

                        continue;
                    }
                    _products.Add(ppi010);
                    String kindId = ppi010.ProdID.Substring(0, 3);
                    if (_kindsIdx.ContainsKey(kindId))
                    {
                        int idx = _kindsIdx[kindId];
                        ppi010.KindIdx = idx;
                        _kinds[idx].ProductCnt++;
                    }
                    _productsIdx.Add(ppi010.ProdID, profs);
                    profs++;
                }
                // The ladder collection is not cleared, so ladders from earlier loads stay in
                // place and any product ID read again replaces its entry.
                for (i = 0; i < n3; i++)
                {
                    byte[] bf2 = fh.ReadBytes(i012Len);
                    int pos = 0;
                    var pp = new PushI012();
                    pp.MarketType = (char)bf2[pos]; pos += 1;
                    pp.PkgTime = BitConverter.ToInt64(bf2, pos); pos += 8;
                    pp.SeqNo = BitConverter.ToInt32(bf2, pos); pos += 4;
                    pp.Version = (char)bf2[pos]; pos += 1;
                    pp.ProdID = _asciiEncoder.GetString(bf2, pos, 10).Trim(); pos += 10;
                    pp.UpLevelCount = (char)bf2[pos]; pos += 1;
                    for (int j = 0; j < LevelMax; j++)
                    {
                        var l = new PushI012Level();
                        l.Level = (char)bf2[pos]; pos += 1;
                        l.Price = BitConverter.ToInt32(bf2, pos); pos += 4;
                        pp.UpLevel[j] = l;
                    }

                    pp.DnLevelCount = (char)bf2[pos]; pos += 1;
                    for (int j = 0; j < LevelMax; j++)
                    {
                        var l = new PushI012Level();
                        l.Level = (char)bf2[pos]; pos += 1;
                        l.Price = BitConverter.ToInt32(bf2, pos); pos += 4;
                        pp.DnLevel[j] = l;
                    }
                    if (!_upDnInformationCollection.ContainsKey(pp.ProdID))
                        _upDnInformationCollection.Add(pp.ProdID, pp);
                    else
                        _upDnInformationCollection[pp.ProdID] = pp;
                }
                fd.Close();
                fd = null;
                for (i = _kinds.Count - 1; i >= 0; i--)
                { // 刪除沒有的.
                    if (_kinds[i].ProductCnt == 0)
                        _kinds.RemoveAt(i);
                }
                // Pruning runs over the whole merged list, so earlier kinds are removed too if
                // their ProductCnt is zero.
                _kindsIdx.Clear();
                n1 = _kinds.Count;
                for (i = 0; i < n1; i++)
                {
                    _kindsIdx.Add(_kinds[i].KindID, i);
                    _kinds[i].Index = i;
                }

                // Iterates over all products, old and new, because pruning may have shifted every
                // kind position.
                for (i = 0; i < _products.Count; i++)
                {
                    var l = _products[i];
                    String kindId = l.ProdID.Substring(0, 3);
                    if (_kindsIdx.ContainsKey(kindId))
                    {
                        l.KindIdx = _kindsIdx[kindId];
                    }
                    PushI012 ppi012;
                    if (_upDnInformationCollection.TryGetValue(l.ProdID, out ppi012))
                    {
                        l.UpLimitLevels = ppi012.UpLevel;
                        l.DnLimitLevels = ppi012.DnLevel;
                        l.MaxUpLimitCount = ppi012.UpLevelCount;
                        l.MaxDnLimitCount = ppi012.DnLevelCount;
                    }
                }
            }
            catch
            {
                if (fd != null) fd.Close();
                return -9;
            }

            if (MakeHotYMData() == false)
                return -9;
            else
                return 0;
        }

        /// <summary>
        /// For each kind, finds the smallest nonzero EndDate / 100 among its products, then marks
        /// as hot every product whose value equals its kind's minimum. For example, products with
        /// EndDate 1234501 and 1234601 give 12345 and 12346, so only the first is hot. HotYM is
        /// never reset here, so in a night-session merge a kind that already existed keeps any
        /// smaller value from earlier loads. Returns false if any step throws, such as a KindIdx
        /// outside _kinds.
        /// </summary>
        public bool MakeHotYMData()
        {
            try
            {
                for (int i = 0; i < _products.Count; i++)
                {
                    var item = _products[i];
                    int kindIdx = item.KindIdx;
                    int endDateYM = item.EndDate / 100;
                    // Zero means that no value has been set yet, so the first product of a kind
                    // always seeds HotYM.
                    if (_kinds[kindIdx].HotYM == 0)
                        _kinds[kindIdx].HotYM = endDateYM;
                    else if (_kinds[kindIdx].HotYM > endDateYM)
                        _kinds[kindIdx].HotYM = endDateYM;
                }

                // A second pass is needed because a kind's minimum is known only after all of its
                // products have been seen.
                for (int i = 0; i < _products.Count; i++)
                {
                    var item = _products[i];
                    int kindIdx = item.KindIdx;
                    int endDateYM = item.EndDate / 100;
                    item.IsHot = (_kinds[kindIdx].HotYM == endDateYM);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for an unknown product ID; otherwise delegates to the index overload.
        /// </summary>
        public PRODUCT_DETAIL ProductDetail(string prod_id)
        {
            if (_productsIdx.ContainsKey(prod_id))
            {
                var idx = _productsIdx[prod_id];
                return ProductDetail(idx);
            }
            else
                return null;
        }

        /// <summary>
        /// Builds a detached snapshot that merges the product's own fields with those of its kind.
        /// Returns null for an index outside _products. For StrikePriceDecimalLocate the product's
        /// value is used, while the other kind-level fields come from the kind record.
        /// </summary>
        public PRODUCT_DETAIL ProductDetail(int idx)
        {
            if (idx >= _products.Count || idx < 0)
            {
                return null;
            }
            var product = _products.ElementAt(idx);
            var l = new PRODUCT_DETAIL();
            l.MarketType = product.MarketType;
            l.ProdID = product.ProdID;
            l.ReferencePrice = product.ReferencePrice;
            l.EndDate = product.EndDate;
            l.DeviveryDate = product.DeviveryDate;
            l.UpLimitLevel = product.UpLimitLevel;
            l.DownLimitLevel = product.DownLimitLevel;
            l.IsHot = product.IsHot;
            l.KindIdx = product.KindIdx;
            // The top limit price is the last used ladder entry: with MaxUpLimitCount 3 it is
            // entry 2. A count of 0 or 1 falls back to entry 0, which holds zeros if no I012
            // record was attached.
            if (product.MaxUpLimitCount > 1)
                l.UpLimitPriceMax = product.UpLimitLevels[product.MaxUpLimitCount - 1].Price;
            else
                l.UpLimitPriceMax = product.UpLimitLevels[0].Price;

            if (product.MaxDnLimitCount > 1)
                l.DownLimitPriceMax = product.DnLimitLevels[product.MaxDnLimitCount - 1].Price;
            else
                l.DownLimitPriceMax = product.DnLimitLevels[0].Price;

            // Copies only prices, stopping at whichever array is shorter, so the output arrays may
            // have a different size than LevelMax.
            for (int i = 0; i < product.UpLimitLevels.Count(); i++)
            {
                if (i >= l.UpLimitLevels.Length) break;
                l.UpLimitLevels[i] = product.UpLimitLevels[i].Price;
            }
            for (int i = 0; i < product.DnLimitLevels.Count(); i++)
            {
                if (i >= l.DownLimitLevels.Length) break;
                l.DownLimitLevels[i] = product.DnLimitLevels[i].Price;
            }

            // ElementAt throws if KindIdx is outside _kinds; this method does not catch that.
            var k = _kinds.ElementAt(product.KindIdx);
            l.KindID = k.KindID;
            l.Name = k.Name;
            l.StockID = k.StockID;
            l.SubType = k.SubType;
            l.ContractSize = k.ContractSize;
            l.StatusCode = k.StatusCode;
            l.Currency = k.Currency;
            l.DecimalLocate = k.DecimalLocate;
            l.StrikePriceDecimalLocate = product.StrikePriceDecimalLocate;

            return l;
        }

        /// <summary>
        /// Returns the kind at a list position, or null when the position is out of range, since
        /// ElementAt throws and the catch block swallows the exception.
        /// </summary>
        public PRODUCT_KIND_DETAIL ProductKindDetail(int idx)
        {
            try
            {
                var k = _kinds.ElementAt(idx);
                PRODUCT_KIND_DETAIL l = new PRODUCT_KIND_DETAIL();
                l.kind_id = k.KindID;
                l.name = k.Name;
                l.stock_id = k.StockID;
                l.subtype = k.SubType;
                l.contract_size = k.ContractSize;
                l.status_code = k.StatusCode;
                l.currency_type = k.Currency;
                l.decimal_locate = k.DecimalLocate;
                l.strike_price_decimal_locate = k.StrikePriceDecimalLocate;
                l.underlying_type = k.UnderlyingType;
                l.industryGroup = k.IndustryGroup;
                l.industryName = k.IndustryName;
                l.stockName = k.StockName;
                return l;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the position of an exact kind-ID match first; otherwise the first kind whose
        /// name or ID contains ss, or -1. IndexOf with a string is culture-sensitive, and an empty
        /// ss matches the first kind, returning 0 when any kinds are loaded.
        /// </summary>
        public int SearchKind(String ss)
        {
            int r = -1;
            if (_kindsIdx.ContainsKey(ss))
                return _kindsIdx[ss];
            else
            {
                for (int i = 0; i < _kinds.Count; i++)
                {
                    if (_kinds[i].Name.IndexOf(ss) >= 0 || _kinds[i].KindID.IndexOf(ss) >= 0)
                    {
                        r = i;
                        break;
                    }
                }
                return r;
            }
        }
        /// <summary>
        /// Exact kind-ID lookup only, returning -1 when the ID is not loaded.
        /// </summary>
        public int FindKind(String ss)
        {
            int r = -1;
            if (_kindsIdx.ContainsKey(ss))
                return _kindsIdx[ss];
            else
                return r;
        }

        /// <summary>
        /// For each kind whose stock ID is a key in di_product, uses the mapped value as a position
        /// in industry_ids to set the industry group, and looks up the group name in di_industry.
        /// The stock name is the kind name with the literal "期貨" removed. The method always returns
        /// 0, and a position outside industry_ids throws to the caller.
        /// </summary>
        public int SetIndustryData(ref Dictionary<int, string> di_industry, ref Dictionary<string, int> di_product, ref string[] stock_names, ref int[] industry_ids)
        {
            for (int i = 0; i < _kinds.Count(); i++)
            {
                string stockId = _kinds[i].StockID.Trim();
                if (di_product.ContainsKey(stockId))
                {
                    int cnt = di_product[stockId];
                    _kinds[i].StockName = _kinds[i].Name;
                    _kinds[i].StockName = _kinds[i].StockName.Replace("期貨", "");
                    _kinds[i].IndustryGroup = industry_ids[cnt];
                    if (di_industry.ContainsKey(industry_ids[cnt]))
                    {
                        _kinds[i].IndustryName = di_industry[industry_ids[cnt]];
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Same enrichment as the other overload, but it reads stock details and industry names
        /// from the given STKProducts, skipping kinds with an empty stock ID or no matching stock.
        /// An industry ID that Convert.ToInt32 cannot parse leaves IndustryGroup at 20, and the
        /// name is still looked up in industry_map by the raw ID.
        /// </summary>
        public void SetIndustryData(ref STKProducts stk_prods)
        {
            for (int i = 0; i < _kinds.Count(); i++)
            {
                string stock_id = _kinds[i].StockID.Trim();
                if (!stock_id.Equals(""))
                {
                    PRODUCT_STOCK_DETAIL stock_d = stk_prods.StockDetail(stock_id);
                    if (stock_d != null)
                    {
                        _kinds[i].StockName = _kinds[i].Name;
                        _kinds[i].StockName = _kinds[i].StockName.Replace("期貨", "");
                        try
                        {
                            _kinds[i].IndustryGroup = Convert.ToInt32(stock_d.industry_id);
                        }
                        catch
                        {
                            _kinds[i].IndustryGroup = 20;
                        }
                        if (stk_prods.industry_map.ContainsKey(stock_d.industry_id))
                        {
                            _kinds[i].IndustryName = stk_prods.industry_map[stock_d.industry_id];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A product record from the second file block, plus derived links set by the loaders:
        /// KindIdx, IsHot, the ladder counts and the ladder arrays that are shared with the
        /// matching PushI012.
        /// </summary>
        private class PushI010
        {
            public char MarketType { get; set; }
            public char Version { get; set; }
            public string ProdID { get; set; }
            public int ReferencePrice { get; set; }
            public char ProdKind { get; set; }
            public char DecimalLocate { get; set; }
            public char StrikePriceDecimalLocate { get; set; }
            public int BeginDate { get; set; }
            public int EndDate { get; set; }
            public char FlowGroup { get; set; }
            public int DeviveryDate { get; set; }
            public char DynamicBanding { get; set; }
            public int UpLimitLevel { get; set; }
            public int DownLimitLevel { get; set; }
            public int KindIdx { get; set; }
            public int Index { get; set; }
            public bool IsHot { get; set; }
            public int MaxUpLimitCount { get; set; }
            public int MaxDnLimitCount { get; set; }
            public PushI012Level[] UpLimitLevels { get; set; } = new PushI012Level[LevelMax];
            public PushI012Level[] DnLimitLevels { get; set; } = new PushI012Level[LevelMax];
        }

        /// <summary>
        /// A kind record from the first file block. ProductCnt, HotYM and the industry fields are
        /// filled later by the loaders, MakeHotYMData and SetIndustryData.
        /// </summary>
        private class PushI011
        {
            public char MarketType { get; set; }
            public string KindID { get; set; }
            public string Name { get; set; }
            public string StockID { get; set; }
            public char SubType { get; set; }
            public long ContractSize { get; set; }
            public char StatusCode { get; set; }
            public char Currency { get; set; }
            public char DecimalLocate { get; set; }
            public char StrikePriceDecimalLocate { get; set; }
            public char AcceptQuoteFlag { get; set; }
            public string BeginDate { get; set; }
            public char BlockTradeFlag { get; set; }
            public char ExpiryType { get; set; }
            public char UnderlyingType { get; set; }
            public char MarketCloseGroup { get; set; }
            public int Index { get; set; }
            public int HotYM { get; set; }
            public int IndustryGroup { get; set; }
            public string IndustryName { get; set; }
            public string StockName { get; set; }
            public int ProductCnt { get; set; }
        }

        /// <summary>
        /// A single ladder step. Because it is a struct, new ladder arrays start filled with zeroed
        /// entries rather than nulls, which is what the fallback reads in ProductDetail rely on.
        /// </summary>
        public struct PushI012Level
        {
            public char Level { get; set; }
            public int Price { get; set; }
        }

        /// <summary>
        /// A limit-ladder record from the third file block. The count bytes say how many of the 20
        /// entries per side are meaningful.
        /// </summary>
        private class PushI012
        {
            public char MarketType { get; set; }
            public long PkgTime { get; set; }
            public int SeqNo { get; set; }
            public char Version { get; set; }
            public string ProdID { get; set; }
            public char UpLevelCount { get; set; }
            public char DnLevelCount { get; set; }
            public PushI012Level[] UpLevel { get; set; } = new PushI012Level[LevelMax];
            public PushI012Level[] DnLevel { get; set; } = new PushI012Level[LevelMax];
        }
    }
}
