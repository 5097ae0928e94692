namespace Braratec.Core.Interfaces;

/// <summary>
/// 录像服务（RecordService）；录像现由 ICameraService 完成，尚无调用方使用它的成员
/// </summary>
public interface IRecordService
{
}
