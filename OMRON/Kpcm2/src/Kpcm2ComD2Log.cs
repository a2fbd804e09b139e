/*
 * Handles the replies to log-fetch commands, one reply at a time. Each reply is checked, and its
 * records are appended to the list carried in the send data's AllData. While more records remain,
 * a Progress notice goes out and the next request is queued through SendAdd, carrying that same
 * list. When the last reply arrives, a Receive notice hands on the result. The three whole-log
 * commands differ only in the record type and its starting offset; GetData instead steps through
 * ranges read from GetDataRanges.
 */
using System;
using System.Collections;

namespace OMRON
{
    //-------------------------------------------------------------------------
    //  Kpcm2ComD2 ログ取得の応答
    //
    //-------------------------------------------------------------------------
    public partial class Kpcm2ComD2 {
        /// <summary>
        /// 全件取得の応答（STX, コード, 状態, 総数(2), 番号(2), レコード, ETX, BCC）を 1 件ずつ集め、
        /// 番号が総数に達するまで次の番号を要求する。最後に集めたリストを Receive で通知する。
        /// </summary>
        private bool ResponseGetLogAll(Kpcm2ComSendData snd, byte[] data, ECommand cmd, object record) {
            if (!ChkRcvData(data, cmd)) {
                return false;
            }
            int total = GetDenominator(data);
            int index = GetNumerator(data);
            // A reply whose number differs from the one requested is rejected without adding
            // anything to the list.
            if (index != snd.Num1) {
                return false;
            }
            ArrayList list = snd.AllData as ArrayList;
            // A total of 0 means there are no records, so nothing is added, but Receive still
            // fires with the empty list.
            if (total > 0) {
                list.Add(record);
            }
            // Example: total 5 and index 2 give Progress 40 and a request for number 3; when index
            // reaches 5, Receive fires instead.
            if (total > index) {
                OnNotify(EKpcm2ComNotifyType.Progress, index * 100 / total, null);
                // The same AllData list goes with the next request, so the records build up across
                // the whole chain of replies.
                SendAdd(cmd, snd.Num1 + 1, CreateCommand(cmd, (ushort)(snd.Num1 + 1)), snd.AllData);
            } else {
                OnNotify(EKpcm2ComNotifyType.Receive, (int)cmd, snd.AllData);
            }
            return true;
        }

        bool ResponseGetPowerLogAll(Kpcm2ComSendData snd, byte[] data) {
            // The last argument is the offset at which that record type starts within its reply.
            return ResponseGetLogAll(snd, data, ECommand.GetPowerLogAll, new PowerLog(PowerLog.EPowerLogType.Day, data, 9));
        }

        bool ResponseGetErrorLog(Kpcm2ComSendData snd, byte[] data) {
            return ResponseGetLogAll(snd, data, ECommand.GetErrorLogAll, new ErrorLog(data, 7));
        }

        bool ResponseGetSavingLogAll(Kpcm2ComSendData snd, byte[] data) {
            return ResponseGetLogAll(snd, data, ECommand.GetSavingLogAll, new SavingLog(data, 9));
        }

        /// <summary>
        /// GetData の応答（レコードのみ）を種類（Num1）ごとに集め、開始番号（Num2）を進めて範囲の最後まで
        /// 要求する。最後に送信データ（AllData にリスト）を Receive で通知する。
        /// </summary>
        bool ResponseGetData(Kpcm2ComSendData snd, byte[] data) {
            if (!ChkRcvData(data, ECommand.GetData)) {
                return false;
            }
            int type = snd.Num1;
            // Row type of GetDataRanges supplies the record length (column 1), the total size
            // (column 2) and, below, the step between requests (column 3).
            int length = (int)GetDataRanges[type, 1];
            int size = (int)GetDataRanges[type, 2];
            ArrayList list = snd.AllData as ArrayList;
            // Reads only whole records, starting at byte 3 and stopping 2 bytes before the end.
            // Example: length 20 in a 65-byte reply reads records at 3, 23 and 43, since 63 + 20
            // exceeds 63.
            for (int idx = 3; idx + length <= data.Length - 2; idx += length) {
                if (type == (int)EGetDataType.SavingLog) {
                    SavingLog log = new SavingLog(data, idx);
                    // Records whose date did not decode are left out of the list.
                    if (log.Date != DateTime.MinValue) {
                        list.Add(log);
                    }
                } else {
                    // Subtracting one maps the request type onto the record kind, so type 1 reads
                    // Day records, 2 reads Month records and 3 reads Year records.
                    PowerLog log = new PowerLog((PowerLog.EPowerLogType)(type - 1), data, idx);
                    if (log.Date != DateTime.MinValue) {
                        list.Add(log);
                    }
                }
            }
            // Example: Num2 0, a step of 10 and a size of 40 give next 10, which reports Progress
            // 25 and requests from 10.
            int next = snd.Num2 + (int)GetDataRanges[type, 3];
            if (next < size) {
                OnNotify(EKpcm2ComNotifyType.Progress, next * 100 / size, null);
                SendAdd(ECommand.GetData, type, next, CreateCommand(ECommand.GetData, (EGetDataType)type, (ushort)next), snd.AllData);
            } else {
                // Unlike the whole-log replies, this passes snd itself, so the receiver gets both
                // the type and the list.
                OnNotify(EKpcm2ComNotifyType.Receive, (int)ECommand.GetData, snd);
            }
            return true;
        }
    }
}
