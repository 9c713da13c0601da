/*
 * Maps a schedule file name's extension to a run mode and a sequence type, checks whether the
 * extension is recognized, and checks that a loaded sequence set matches its extension. It also
 * reads a data file's header to see whether its first sequence type may be modified. The same 24
 * extensions appear in GetSchMode, GetSeqType, IsValidExt and IsValidSeqData: 11 go to Cycle mode
 * and 13 to Potentiostat mode. Adding an extension means editing all four switches together, or
 * they disagree.
 */
using System;
using System.IO;
using System.Linq;

using WbcsData;
using LantaDor.Data;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence
{
  public class SchFileLib
  {
    /// <summary>
    /// 저장 파일명 확장자에 따른 모드 추출
    /// </summary>
    /// <param name="schfile">저장파일명</param>
    /// <returns>모드</returns>
    public static eSchMode GetSchMode(string schfile)
    {
      // Path.GetExtension keeps the leading dot, so "run.lit" gives ".lit". String switch matching
      // is exact and case-sensitive, so ".LIT" reaches default.
      string ext = Path.GetExtension(schfile);
      // Cycle is the fallback, so an unrecognized or missing extension yields Cycle mode rather
      // than an error.
      eSchMode sch_mode = eSchMode.Cycle;

      switch (ext)
      {
        case ".cyc":
        case ".cct":
        case ".lit":
        case ".scvt":
        case ".pivt":
        case ".givt":
        case ".gitt":
        case ".pitt":
        case ".evst":
        case ".vscv":
        case ".dcht":
          sch_mode = eSchMode.Cycle;
          break;
        // ".cye" is the only extension here that GetSeqType maps to NORMAL. It shares that type
        // with ".cyc" but runs in Potentiostat mode, so mode and type must both be read to tell
        // the two apart.
        case ".cye":         
        case ".cvt":
        case ".lsvt":
        case ".ecat":
        case ".ecpt":
        case ".ecct":
        case ".tflt":
        case ".pott":
        case ".pdnt":
        case ".polt":
        case ".galt":
        case ".ecot":
        case ".cprt":
          sch_mode = eSchMode.Potentiostat;
          break;
        default:

          break;
      }


      return sch_mode;
    }

    /// <summary>
    /// 저장 파일명 확장자에 따른 시퀀스 추출
    /// </summary>
    /// <param name="schfile">저장파일명</param>
    /// <returns>시퀀스 타입</returns>
    public static eSeqType GetSeqType(string schfile)
    {
      string ext = Path.GetExtension(schfile);
      // An unrecognized extension yields NORMAL. Callers that need to reject unknown files must
      // check IsValidExt, because this result alone looks like a ".cyc" file.
      eSeqType seq_type = eSeqType.NORMAL;

      switch (ext)
      {
        case ".cyc":
          seq_type = eSeqType.NORMAL;
          break;      
        case ".cct":
          seq_type = eSeqType.CCCC;
          break;
        case ".lit":
          seq_type = eSeqType.CCCV;
          break;
        case ".scvt":
          seq_type = eSeqType.SCV;
          break;
        case ".pivt":
          seq_type = eSeqType.PIV;
          break;
        case ".givt":
          seq_type = eSeqType.GIV;
          break;
        case ".gitt":
          seq_type = eSeqType.GITT;
          break;
        case ".pitt":
          seq_type = eSeqType.PITT;
          break;
        case ".evst":
          seq_type = eSeqType.EVS;
          break;
        case ".vscv":
          seq_type = eSeqType.VSCV;
          break;
        case ".dcht":
          seq_type = eSeqType.DCH;
          break;
        // ".cye" shares NORMAL with ".cyc"; GetSchMode is what separates them.
        case ".cye":
          seq_type = eSeqType.NORMAL;
          break;        
        case ".cvt":
          seq_type = eSeqType.CV;
          break;
        case ".lsvt":
          seq_type = eSeqType.LSV;
          break;
        case ".ecat":
          seq_type = eSeqType.ECA;
          break;
        case ".ecpt":
          seq_type = eSeqType.ECP;
          break;
        case ".ecct":
          seq_type = eSeqType.ECC;
          break;
        case ".tflt":
          seq_type = eSeqType.TFL;
          break;
        case ".pott":
          seq_type = eSeqType.POT;
          break;
        case ".pdnt":
          seq_type = eSeqType.PDN;
          break;
        case ".polt":
          seq_type = eSeqType.POL;
          break;
        case ".galt":
          seq_type = eSeqType.GAL;
          break;
        case ".ecot":
          seq_type = eSeqType.ECO;
          break;
        case ".cprt":
          seq_type = eSeqType.CPR;
          break;
        default:

          break;
      }


      return seq_type;
    }

    /// <summary>
    /// Returns true only for the 24 extensions also listed in GetSchMode and GetSeqType. Anything
    /// else returns false, including upper-case variants, an empty extension, and a null file name,
    /// whose null extension falls through to default.
    /// </summary>
    public static bool IsValidExt(string schfile)
    {
      bool valid = false;

      string schfileext = Path.GetExtension(schfile);

      switch (schfileext)
      {
        case ".cyc":
          valid = true;
          break;
        case ".cct":
          valid = true;
          break;
        case ".lit":
          valid = true;
          break;
        case ".scvt":
          valid = true;
          break;
        case ".pivt":
          valid = true;
          break;
        case ".givt":
          valid = true;
          break;
        case ".gitt":
          valid = true;
          break;
        case ".pitt":
          valid = true;
          break;
        case ".evst":
          valid = true;
          break;
        case ".vscv":
          valid = true;
          break;
        case ".dcht":
          valid = true;
          break;
        case ".cye":
          valid = true;
          break;
        case ".cvt":
          valid = true;
          break;
        case ".lsvt":
          valid = true;
          break;
        case ".ecat":
          valid = true;
          break;
        case ".ecpt":
          valid = true;
          break;
        case ".ecct":
          valid = true;
          break;
        case ".tflt":
          valid = true;
          break;
        case ".pott":
          valid = true;
          break;
        case ".pdnt":
          valid = true;
          break;
        case ".polt":
          valid = true;
          break;
        case ".galt":
          valid = true;
          break;
        case ".ecot":
          valid = true;
          break;
        case ".cprt":
          valid = true;
          break;       
        default:
          break;
      }

      return valid;
    }

    /// <summary>
    /// Confirms that a sequence set fits the technique its extension names. A null set gives false.
    /// ".cyc" and ".cye" accept any set. Every other extension requires the last entry's Type to
    /// equal what GetSeqType returns for that extension. For example, "a.cvt" with a last entry of
    /// type CV gives true, and with LSV gives false. An empty SeqDataList makes Last() throw
    /// instead of returning false.
    /// </summary>
    public static bool IsValidSeqData(string schfile, SeqDataSet sds)
    {
      bool valid = false;

      if (sds != null)
      {
        string ext = Path.GetExtension(schfile);
        switch (ext)
        {
          // Mixed NORMAL sequences carry no single technique type, so the list is not inspected
          // for ".cyc" or ".cye".
          case ".cyc":
            valid = true;
            break;        
          case ".cct":
            if (sds.SeqDataList.Last().Type == eSeqType.CCCC) valid = true;
            break;
          case ".lit":
            if (sds.SeqDataList.Last().Type == eSeqType.CCCV) valid = true;
            break;
          case ".scvt":
            if (sds.SeqDataList.Last().Type == eSeqType.SCV) valid = true;
            break;
          case ".pivt":
            if (sds.SeqDataList.Last().Type == eSeqType.PIV) valid = true;
            break;
          case ".givt":
            if (sds.SeqDataList.Last().Type == eSeqType.GIV) valid = true;
            break;
          case ".gitt":
            if (sds.SeqDataList.Last().Type == eSeqType.GITT) valid = true;
            break;
          case ".pitt":
            if (sds.SeqDataList.Last().Type == eSeqType.PITT) valid = true;
            break;
          case ".evst":
            if (sds.SeqDataList.Last().Type == eSeqType.EVS) valid = true;
            break;
          case ".vscv":
            if (sds.SeqDataList.Last().Type == eSeqType.VSCV) valid = true;
            break;
          case ".dcht":
            if (sds.SeqDataList.Last().Type == eSeqType.DCH) valid = true;
            break;
          case ".cye":
            valid = true;
            break;
          case ".cvt":
            if (sds.SeqDataList.Last().Type == eSeqType.CV) valid = true;
            break;
          case ".lsvt":
            if (sds.SeqDataList.Last().Type == eSeqType.LSV) valid = true;
            break;
          case ".ecat":
            if (sds.SeqDataList.Last().Type == eSeqType.ECA) valid = true;
            break;
          case ".ecpt":
            if (sds.SeqDataList.Last().Type == eSeqType.ECP) valid = true;
            break;
          case ".ecct":
            if (sds.SeqDataList.Last().Type == eSeqType.ECC) valid = true;
            break;
          case ".tflt":
            if (sds.SeqDataList.Last().Type == eSeqType.TFL) valid = true;
            break;
          case ".pott":
            if (sds.SeqDataList.Last().Type == eSeqType.POT) valid = true;
            break;
          case ".pdnt":
            if (sds.SeqDataList.Last().Type == eSeqType.PDN) valid = true;
            break;
          case ".polt":
            if (sds.SeqDataList.Last().Type == eSeqType.POL) valid = true;
            break;
          case ".galt":
            if (sds.SeqDataList.Last().Type == eSeqType.GAL) valid = true;
            break;
          case ".ecot":
            if (sds.SeqDataList.Last().Type == eSeqType.ECO) valid = true;
            break;
          case ".cprt":
            if (sds.SeqDataList.Last().Type == eSeqType.CPR) valid = true;
            break;          
          default:
            break;
        }
      }
      return valid;
    }

    /// <summary>
    /// Reads the header of a data file and takes the first entry of its stored sequence set. It
    /// returns whether that entry's Type is in DataFileReader.AvailableModifyItems. This check uses
    /// First() while IsValidSeqData uses Last(), so the two look at opposite ends of the list. An
    /// empty list makes First() throw.
    /// </summary>
    public static bool IsModifySeqData(string datfile)
    {
      DataHeaderValues dfh = DataFileReader.GetDataFileHeader(datfile);
      SeqData pre_sdsdata = dfh.seqDataSet.SeqDataList.First();

      return DataFileReader.AvailableModifyItems.Contains(pre_sdsdata.Type);
    }
  }
}
