#region 사용 네임스페이스

using System;
using System.Runtime.Serialization.Formatters.Binary;

using WbcsData;
using CommonLib;

#endregion

namespace LantaDor
{
  /// <summary>
  /// Binary serialization stores auto-property backing fields by name, so renaming a property
  /// breaks reading data serialized before the rename.
  /// </summary>
  [Serializable]
  public class TestReport
  {
    #region 시험 요약 필드
    /// <summary>
    /// 작성자 이름
    /// </summary>
    public string Name { get; set; } 
    /// <summary>
    /// 시퀀스 작성자 이름
    /// </summary>
    public string SchMaker { get; set; }
    /// <summary>
    /// 시료 정보
    /// </summary>
    public string ProductInfo { get; set; }      
    /// <summary>
    /// 분석물질
    /// </summary>
    public string CellType { get; set; }
    /// <summary>
    /// 분석물질 무게
    /// </summary>
    public double CellWeight { get; set; }
    /// <summary>
    /// 충방전 C-Rate
    /// </summary>
    public string CRate { get; set; }
    /// <summary>
    /// 분석물질 용량
    /// </summary>
    public double CellCapacity { get; set; }        
    /// <summary>
    /// 전극 면적
    /// </summary>
    public double ElectrodeArea { get; set; }
    /// <summary>
    /// 어떤 사이클에서부터 분석을 실행했는가
    /// </summary>
    public int StartStepIndex { get; set; }
    /// <summary>
    /// 설명내용
    /// </summary>
    public string Memo { get; set; }
    /// <summary>
    /// 전류 반전 체크박스
    /// </summary>
    public bool ReverseCurrentPolarity { get; set; }
    /// <summary>
    /// 데이터 중간 취득 설정
    /// true : End, false : This Step
    /// </summary>
    public bool SampStepEnd { get; set; }
    /// <summary>
    /// 시험환경 객체
    /// </summary>
    public TestCellInfor CellInfor { get; set; }
    /// <summary>
    /// 취득 주기
    /// </summary>
    public int SkipCount { get; set; } // 샘플링 설정 - 샘플링 주기

    /// <summary>
    /// 전류기준 플래그
    /// </summary>
    public bool CurrEnable { get; set; }
    /// <summary>
    /// 전류기준 AND/OR true : AND, false : OR
    /// </summary>
    public bool CurrOption { get; set; }
    /// <summary>
    /// 전류 변화량
    /// </summary>
    public double CurrAlpha { get; set; }
    /// <summary>
    /// 최소전류
    /// </summary>
    public double CurrentMin { get; set; }
    /// <summary>
    /// 최대전류
    /// </summary>
    public double CurrentMax { get; set; }

    /// <summary>
    /// 전압기준 플래그
    /// </summary>
    public bool VoltEnable { get; set; }
    /// <summary>
    /// 전압기준 AND/OR true : AND, false : OR
    /// </summary>
    public bool VoltOption { get; set; }
    /// <summary>
    /// 전압 변화량
    /// </summary>
    public double VoltAlpha { get; set; }
    /// <summary>
    /// 최소전압
    /// </summary>
    public double VoltageMin { get; set; }
    /// <summary>
    /// 최대전압
    /// </summary>
    public double VoltageMax { get; set; }

    /// <summary>
    /// 온도기준 플래그
    /// </summary>
    public bool TempEnable { get; set; }
    /// <summary>
    /// 온도기준 AND/OR
    /// </summary>
    public bool TempOption { get; set; }
    /// <summary>
    /// 온도 변화량
    /// </summary>
    public double TempAlpha { get; set; }
    /// <summary>
    /// 최소온도
    /// </summary>
    public double TempMin { get; set; }
    /// <summary>
    /// 최대온도
    /// </summary>
    public double TempMax { get; set; }

    /// <summary>
    /// 보조전압기준 플래그
    /// </summary>
    public bool AuxVEnable { get; set; }
    /// <summary>
    /// 보조전압기준 AND/OR
    /// </summary>
    public bool AuxVOption { get; set; }
    /// <summary>
    /// 보조전압 변화량
    /// </summary>
    public double AuxVAlpha { get; set; }
    /// <summary>
    /// 최소보조전압
    /// </summary>
    public double AuxVMin { get; set; }
    /// <summary>
    /// 최대보조전압
    /// </summary>
    public double AuxVMax { get; set; }


    // 고급 데이터 필터

    /// <summary>
    /// 효율
    /// </summary>
    public bool EnEffiencyMax { get; set; }
    public double EffiencyMax { get; set; }
    public bool EnEffiencyMin { get; set; }
    public double EffiencyMin { get; set; }

    /// <summary>
    /// 방전 Tail 정전압
    /// </summary>   
    public double StbyVMax { get; set; }
    /// <summary>
    /// 충전 Tail 정전압
    /// </summary>   
    public double StbyVMin { get; set; }

    #endregion

    /// <summary>
    /// Text fields start empty rather than null, and CellInfor is always created, so a new report
    /// has no null members until a setter assigns one.
    /// </summary>
    public TestReport()
    {
      Name = string.Empty;
      SchMaker = string.Empty;
      ProductInfo = string.Empty;
      CellType = string.Empty;
      // Weight, capacity and area default to 1.0, and CRate holds the text "1" rather than a
      // number.
      CellWeight = 1.0;
      CRate = "1";
      CellCapacity = 1.0;
      ElectrodeArea = 1.0;
      // Counting starts at 1 here, not 0.
      StartStepIndex = 1;
      Memo = string.Empty;     
      ReverseCurrentPolarity = false;
      SampStepEnd = true;

      CellInfor = new TestCellInfor();

      // All four filter groups start enabled, combined with AND, with a 0.05 change threshold.
      // Their Min and Max limits and SkipCount are never set here and stay 0.
      CurrEnable = true;
      CurrOption = true;
      CurrAlpha = 0.05;

      VoltEnable = true;
      VoltOption = true;
      VoltAlpha = 0.05;

      TempEnable = true;
      TempOption = true;
      TempAlpha = 0.05;

      AuxVEnable = true;
      AuxVOption = true;
      AuxVAlpha = 0.05;

      // Both efficiency limits start switched off, with 0 as the value.
      EnEffiencyMax = false;
      EffiencyMax = 0.0;
      EnEffiencyMin = false;
      EffiencyMin = 0.0;

      StbyVMax = 5.0;
      StbyVMin = 0.01;
    }
  }

  /// <summary>
  /// These defaults are fixed numbers that do not depend on CellType or any other report field.
  /// Every new instance gets the same values until a caller overwrites them.
  /// </summary>
  [Serializable]
  public class TestCellInfor
  {
    public double EquivWeight { get; set; }
    public double Density { get; set; }
    public double BetaA { get; set; }
    public double BetaC { get; set; }

    public TestCellInfor()
    {
      EquivWeight = 27.92;
      Density = 7.87;
      BetaA = 0.12;
      BetaC = 0.12;
    }
  }
}
