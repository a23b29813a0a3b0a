// Stand-in for the Suprema SDK's matcher (UFMatcher) and template database (UFDatabase): the
// members that 011 calls. Matching is equality of the captured data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Suprema
{
    public enum UFM_STATUS { OK = 0, ERROR = -1, NOT_MATCHED = -2 }

    public enum UFD_STATUS { OK = 0, ERROR = -1, NOT_FOUND = -2 }

    public class UFMatcher
    {
        static bool Same(byte[] a, int aSize, byte[] b, int bSize)
        {
            return aSize == bSize && a.Take(aSize).SequenceEqual(b.Take(bSize));
        }

        /// <summary>
        /// Here a match is byte equality of the two templates. The SDK compares fingerprints by
        /// score.
        /// </summary>
        public UFM_STATUS Verify(byte[] template1, int template1Size, byte[] template2, int template2Size, out bool verifySucceed)
        {
            verifySucceed = Same(template1, template1Size, template2, template2Size);
            return UFM_STATUS.OK;
        }

        /// <summary>NOT_MATCHED, with index -1, when no template of the array matches.</summary>
        public UFM_STATUS Identify(byte[] template, int templateSize, byte[][] templateArray, int[] templateSizeArray, int templateNum, int timeout, out int matchIndex)
        {
            for (matchIndex = 0; matchIndex < templateNum; matchIndex++)
                if (Same(template, templateSize, templateArray[matchIndex], templateSizeArray[matchIndex]))
                    return UFM_STATUS.OK;
            matchIndex = -1;
            return UFM_STATUS.NOT_MATCHED;
        }

        /// <summary>
        /// The timeout is ignored, and IdentifyMT runs the same single loop as Identify.
        /// </summary>
        public UFM_STATUS IdentifyMT(byte[] template, int templateSize, byte[][] templateArray, int[] templateSizeArray, int templateNum, int timeout, out int matchIndex)
        {
            return Identify(template, templateSize, templateArray, templateSizeArray, templateNum, timeout, out matchIndex);
        }
    }

    /// <summary>
    /// Records of user, finger, one or two templates and a memo, kept in the file that Open
    /// names, one record a line.
    /// </summary>
    public class UFDatabase
    {
        class Record
        {
            public string UserID, Memo;
            public int Finger;
            public byte[] Template1, Template2;
        }

        string file;
        List<Record> records = new List<Record>();

        public UFD_STATUS Open(string connection, string userID, string password)
        {
            try
            {
                file = connection;
                records = !File.Exists(file) ? new List<Record>() : File.ReadAllLines(file).Select(l => l.Split('\t')).Select(f => new Record
                {
                    UserID = f[0], Finger = int.Parse(f[1]), Template1 = Convert.FromBase64String(f[2]),
                    Template2 = Convert.FromBase64String(f[3]), Memo = f[4]
                }).ToList();
                return UFD_STATUS.OK;
            }
            catch (Exception)
            {
                return UFD_STATUS.ERROR;
            }
        }

        /// <summary>
        /// Close does nothing here. Every change was already written to the file by Save.
        /// </summary>
        public UFD_STATUS Close()
        {
            return UFD_STATUS.OK;
        }

        UFD_STATUS Save()
        {
            File.WriteAllLines(file, records.Select(r => string.Join("\t", r.UserID, r.Finger,
                Convert.ToBase64String(r.Template1), Convert.ToBase64String(r.Template2), r.Memo)));
            return UFD_STATUS.OK;
        }

        public UFD_STATUS AddData(string userID, int fingerIndex, byte[] template1, int template1Size, byte[] template2, int template2Size, string memo)
        {
            records.Add(new Record
            {
                UserID = userID, Finger = fingerIndex, Memo = memo ?? "",
                Template1 = template1.Take(template1Size).ToArray(),
                Template2 = template2 == null ? new byte[0] : template2.Take(template2Size).ToArray()
            });
            return Save();
        }

        static UFD_STATUS Copy(Record r, byte[] template1, out int template1Size, byte[] template2, out int template2Size, out string memo)
        {
            r.Template1.CopyTo(template1, 0);
            template1Size = r.Template1.Length;
            r.Template2.CopyTo(template2, 0);
            template2Size = r.Template2.Length;
            memo = r.Memo;
            return UFD_STATUS.OK;
        }

        public UFD_STATUS GetDataByUserInfo(string userID, int fingerIndex, byte[] template1, out int template1Size, byte[] template2, out int template2Size, out string memo)
        {
            var r = records.FirstOrDefault(x => x.UserID == userID && x.Finger == fingerIndex);
            if (r == null)
            {
                template1Size = template2Size = 0;
                memo = null;
                return UFD_STATUS.NOT_FOUND;
            }
            return Copy(r, template1, out template1Size, template2, out template2Size, out memo);
        }

        public UFD_STATUS GetDataByIndex(int index, out int fingerIndex, out string userID, out int dataIndex, byte[] template1, out int template1Size, byte[] template2, out int template2Size, out string memo)
        {
            dataIndex = index;
            if (index < 0 || index >= records.Count)
            {
                fingerIndex = template1Size = template2Size = 0;
                userID = memo = null;
                return UFD_STATUS.NOT_FOUND;
            }
            var r = records[index];
            fingerIndex = r.Finger;
            userID = r.UserID;
            return Copy(r, template1, out template1Size, template2, out template2Size, out memo);
        }

        public UFD_STATUS GetDataNumber(out int dataNumber)
        {
            dataNumber = records.Count;
            return UFD_STATUS.OK;
        }

        public UFD_STATUS RemoveDataByUserID(string userID)
        {
            return records.RemoveAll(r => r.UserID == userID) == 0 ? UFD_STATUS.NOT_FOUND : Save();
        }

        public UFD_STATUS RemoveAllData()
        {
            records.Clear();
            return Save();
        }
    }
}
