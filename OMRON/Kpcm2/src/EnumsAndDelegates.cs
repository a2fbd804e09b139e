/*
 * Declares the enumerations and event delegate types used across the OMRON namespace. The
 * enumerations give explicit integer values for period, save, command, mode, message, unit and
 * status codes. Each of the three handler types takes one of these enums as its second parameter.
 */
using System;

namespace OMRON
{
	public enum EPeriodType : int
	{
		Year = 2,
		Month = 1,
		Day = 0
	}

	/// <summary>
	/// The values are separate bits (1, 2, 4), so they combine with bitwise OR. For example,
	/// PowerLog | ErrorLog is 5, and None (0) means no bit is set.
	/// </summary>
	[Flags]
	public enum DataSaveType : int
	{
		ErrorLog = 4,
		PowerLog = 1,
		None = 0,
		PowerSaveLog = 2
	}

	public delegate void ComStatusNotifyEventHandler(object sender, ENotifyComStatus status);

	public enum ECmdTypeM2 : int
	{
		Operation = 9,
		ModeChange = 8,
		WriteGeneral = 7,
		ReadGeneral = 6,
		WriteParam = 5,
		ReadParam = 4,
		Echo = 3,
		ReadCtrl = 2,
		EventRes = 1,
		EventReq = 0
	}

	public enum EErrorNotifyStatus : int
	{
		/// <summary>
		/// Because Error is 0, it is the default value of this enum. The specific errors run from 1
		/// to 21.
		/// </summary>
		Error = 0,
		FileWriteError = 21,
		RestoreHeaderError = 20,
		SettingRangeError = 19,
		SWResetError = 18,
		UpdateModeError = 17,
		SetImageError = 16,
		DataSaveError = 15,
		InitializeError = 14,
		GuiUpdateError = 13,
		FirmUpdateError = 12,
		OSUpdateError = 11,
		RestoreDataError = 10,
		RestoreSettingError = 9,
		BackupDataError = 8,
		BackupSettingError = 7,
		GetVersionError = 6,
		SetSettingError = 5,
		GetSettingError = 4,
		ConnectError = 3,
		FileHeaderError = 2,
		FileReadError = 1
	}

	public enum EKpcm2ComErrorCode : int
	{
		ReceiveError = 3,
		SendError = 2,
		CloseError = 1,
		OpenError = 0
	}

	public enum EKpcm2ComNotifyType : int
	{
		Progress = 4,
		Close = 1,
		Error = 5,
		Receive = 3,
		Send = 2,
		Open = 0
	}

	public enum EMode : int
	{
		Maintenance = 1,
		User = 0
	}

	public enum EMsgType : int
	{
		Warning = 2,
		Info = 1,
		Error = 0
	}

	public enum ENotifyComStatus : int
	{
		CloseError = 3,
		OpenError = 2,
		Open = 0,
		Close = 1,
		OpenLoder = 5,
		UnitReconnect = 4
	}

	public enum EUnitType : int
	{
		M2 = 1,
		D2 = 0
	}

	public delegate void ErrorNotifyEventHandler(object sender, EErrorNotifyStatus status);

	public delegate void Kpcm2ComNotifyEventHandler(object Sender, EKpcm2ComNotifyType type, int code, object obj);
}
