/*
 * Turns the guild chat messages held in Global.Data.Guild into display rows for the chat UI.
 * SetData appends only the messages newer than the one behind the first stored row, passing each
 * to ChatList.Add, and then trims the list. ChatList.Add picks a layout by message type: text gets
 * a title row plus body rows, system events get a localized format string filled with arguments,
 * and potion requests get four rows without text. Every row is inserted at index 0, so index 0
 * holds the newest row, and reading the list backwards gives each message's rows in order. Long
 * text is wrapped into rows by ParseString's width estimate.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using App.Net;

namespace App.UI
{
    public class GuildChat
    {
        /// <summary>
        /// Created on the first SetData call; it holds rows, not messages, with the newest first.
        /// </summary>
        public ChatList chatList;

        public GuildChat()
        {
            
        }

        public void SetData()
        {
            int idx = 0;
            var chat = Global.Data.Guild.ChatList;
            var cnt = chat.Count;

            if (chatList == null)
            {
                chatList = new ChatList();
            }
            else if (chatList.Count == 0)
            {
                idx = 0;
            }
            else
            {
                // chatList[0] belongs to the most recently added message that produced rows, so
                // its mid marks where the previous SetData stopped.
                var last = chatList[0].info;
                // If that mid is not found, FindLastIndex gives -1 and the increment restarts from
                // 0, so every source message is added again; when several messages share the mid,
                // the last match is used.
                idx = chat.FindLastIndex(x => x.mid.Equals(last.mid));
                ++idx;
            }

            for (int i = idx; i < cnt; i++)
            {
                chatList.Add(chat[i]);
            }

            /// 저장 개수가 700개를 초과할 때 699번 인덱스부터 초과 개수만큼 삭제. 
            if(chatList.Count > 700)
            {
                // The limit counts rows. With 705 rows, the five rows at indices 699 to 703 are
                // removed and the former index 704 moves to 699, leaving 700.
                chatList.RemoveRange(699, chatList.Count - 700);
            }
        }

        /// <summary>
        /// List of display rows; its Add takes a network message rather than a row and expands it
        /// into rows inserted at the front.
        /// </summary>
        public class ChatList : List<Item>
        {
            /// <summary>
            /// Scratch argument list shared by every Add call; it is cleared at the start of each
            /// call and passed as it is to InitParseSystemMsg.
            /// </summary>
            List<string> argv = new List<string>();

            public ChatList() : base()
            {

            }

            new public void Add(GuildChatList.Item item)
            {
                argv.Clear();
                // Message types not listed here add no rows.
                switch ((Enum.GUILD_MSG_TYPE)item.type)
                {
                    case Enum.GUILD_MSG_TYPE.TEXT:          //일반 채팅
                        SetTitle(item);
                        InitParseMsg(item);
                        break;
                    case Enum.GUILD_MSG_TYPE.JOIN:          //길드 가입 메시지
                        argv.Add(item.nick);
                        InitParseSystemMsg(item, "UI_GUILD_071", argv);
                        break;
                    case Enum.GUILD_MSG_TYPE.JOIN_REQ:      //길드 가입 승인 요청 메시지
                        argv.Add(item.nick);
                        InitParseSystemMsg(item, "UI_GUILD_072", argv);
                        break;
                    case Enum.GUILD_MSG_TYPE.OUT:           //길드 가입 거절 메시지
                        argv.Add(item.nick);
                        InitParseSystemMsg(item, "UI_GUILD_073", argv);
                        break;
                    case Enum.GUILD_MSG_TYPE.QUIT:          //길드 탈퇴 메시지
                        // These cases index item.argv directly, and only InitParseSystemMsg
                        // catches exceptions, so an argv that is too short throws out of Add.
                        argv.Add(item.argv[0]);
                        argv.Add(item.argv[1]);
                        InitParseSystemMsg(item, "UI_GUILD_070", argv);
                        break;
                    case Enum.GUILD_MSG_TYPE.ENTRUST:       //길드 위임 메시지
                        argv.Add(item.argv[1]);
                        InitParseSystemMsg(item, "UI_GUILD_074", argv);
                        break;
                    case Enum.GUILD_MSG_TYPE.EDIT_MEM:      //길드 직위 변경 메시지
                        InitEidtMemMsg(item);
                        break;
                    case Enum.GUILD_MSG_TYPE.APPROVE:       //길드 가입 승인 메시지
                        argv.Add(item.argv[1]);
                        argv.Add(item.argv[0]);
                        InitParseSystemMsg(item, "UI_GUILD_124", argv);
                        break;
                    case Enum.GUILD_MSG_TYPE.GOLDEN_BELL:   //금령종 공유 채팅
                        // The Goldenbell row is looked up by argv[0] parsed as an int; the text
                        // gets the sender nick and that row's item name.
                        string itemName = Table.Manager.Inst.Reader.Goldenbell[Convert.ToInt32(item.argv[0])].ItemName;
                        argv.Add(item.nick);
                        argv.Add(itemName);

                        string systemMsgCode = "UI_GUILD_081";

                        // The alternate text is used only when a second argument exists and parses
                        // to 10; otherwise UI_GUILD_081 is kept.
                        if(item.argv.Count >= 2 &&
                           Convert.ToInt32(item.argv[1]) == 10)
                        {
                            systemMsgCode = "UI_GUILD_180";
                        }
                        InitParseSystemMsg(item, systemMsgCode, argv);
                        break;
                    case Enum.GUILD_MSG_TYPE.MIMIC_REWARD:  //길드 모방 무기 획득 채팅
                        argv.Add(item.nick);

                        TBL.Data.CArms arms = Table.Manager.Inst.Reader.Arms[Convert.ToInt32(item.argv[0])];

                        // Only arms of grade 5 or 6 produce a message; other grades add no rows.
                        // Grade 5 builds the key UI_ArmGradeName_005, and argv[1] = 3 gives "name
                        // x 3".
                        if(arms.Grade == 5 || arms.Grade == 6)
                        {
                            string name = arms.Name;

                            argv.Add(name + " x " + item.argv[1]);
                            argv.Add(Global.Manager.UI.Util.UIText("UI_ArmGradeName_00" + arms.Grade));
                            InitParseSystemMsg(item, "UI_GUILD_105", argv);
                        }
                        break;
                    case Enum.GUILD_MSG_TYPE.POTION_REQ:    //물약 요청
                        InitPotionMsg(item);
                        break;
                }
            }

            /// <summary>
            /// Title row of a text message, with rowNum 0 and the sender nick; it is inserted
            /// before the body rows, so it ends up behind them in the list.
            /// </summary>
            void SetTitle(GuildChatList.Item item)
            {
                Insert(0, new Item(item, 0, item.nick));
            }

            /// <summary>
            /// Picks the text code from the member grade in argv[2] and formats it with argv[1] as
            /// the only argument.
            /// </summary>
            void InitEidtMemMsg(GuildChatList.Item item)
            {
                var grd = Convert.ToInt32(item.argv[2]);
                string code = string.Empty;

                switch ((Enum.GUILD_MEM_GRD)grd)
                {
                    case Enum.GUILD_MEM_GRD.MASTER:
                        code = "UI_GUILD_074";      //위임
                        break;
                    case Enum.GUILD_MEM_GRD.ADMIN:
                        code = "UI_GUILD_075";      //승급
                        break;
                    case Enum.GUILD_MEM_GRD.ELITE:
                        code = "UI_GUILD_076";      //강등
                        break;
                    case Enum.GUILD_MEM_GRD.NORMAL:
                        code = "UI_GUILD_077";      //일반
                        break;
                }

                var list = new List<string>()
                {
                    item.argv[1],
                };

                InitParseSystemMsg(item, code, list);
            }

            /// <summary>
            /// Fills the localized text for code with argv and inserts one row per wrapped line,
            /// with rowNum counting from 0.
            /// </summary>
            void InitParseSystemMsg(GuildChatList.Item item, string code, List<string> argv)
            {
                try
                {
                    string msg = Global.Manager.UI.Util.UIText(code);

                    // Any count other than 1 or 3 uses only the first two arguments; with fewer
                    // than two, indexing throws and the catch below logs it.
                    if (argv.Count == 1)
                    {
                        msg = string.Format(msg, argv[0]);
                    }
                    else if (argv.Count == 3)
                    {
                        msg = string.Format(msg, argv[0], argv[1], argv[2]);
                    }
                    else
                    {
                        msg = string.Format(msg, argv[0], argv[1]);
                    }

                    var parsedMsg = ParseString(msg);
                    
                    for (int i = 0, cnt = parsedMsg.Count; i < cnt; i++)
                    {
                        // Inserting each row at 0 puts the last line first, which matches the
                        // list's reversed order.
                        Insert(0, new Item(item, i, parsedMsg[i]));
                    }
                }
                catch (Exception e)
                {
                    // Format or lookup failures here are logged and the message adds no rows.
                    Core.Utils.AppLogger.Error("ChatList.InitParseSystemMsg.{0}", e.Message);
                }
            }

            void InitParseMsg(GuildChatList.Item item)
            {
                // Newlines are stripped, so rows break only by the width estimate.
                var str = ParseString(item.msg.Replace("\n", string.Empty));

                for (int i = 0, cnt = str.Count; i < cnt; i++)
                {
                    // Body rows start at rowNum 1 because the title row holds 0.
                    Insert(0, new Item(item, i+1, str[i]));
                }
            }

            void InitPotionMsg(GuildChatList.Item item)
            {
                // Potion requests become four rows numbered 0 to 3; row stays null, leaving only
                // info and rowNum set.
                for (int i = 0; i < 4; i++)
                {
                    Insert(0, new Item(item, i));
                }
            }

            //UILabel Width 17px
            /// <returns>UILabel 폭에 따라 row를 나누어 반환함</returns>
            List<string> ParseString(string str)
            {
                // Rows are cut once the running width passes 39 or the string ends; an empty
                // string yields an empty list, so a text message with no body keeps only its title
                // row.
                var list = new List<string>();
                double tmp = 0f;
                // textLen starts at -1, so the first character makes it 0. At a cut it equals the
                // number of characters before the current one in the row, which leaves the current
                // character for the next row.
                int textLen = -1;
                int beginIdx = 0;

                for (int i = 0, len = str.Length; i < len; i++)
                {
                    // Characters in the OtherLetter category, such as Hangul or CJK ideographs,
                    // count 2.1 and all others 1.3. A run of Hangul passes 39 at the 19th
                    // character (19 × 2.1 = 39.9), so the first row holds 18 characters.
                    var c = str[i];

                    //2byte Char
                    tmp += char.GetUnicodeCategory(c).ToString() == "OtherLetter" ? 2.1 : 1.3;
                    ++textLen;

                    //39자를 넘어가거나 마지막 글자라면 분리해서 insert
                    if (tmp > 39 || i == len - 1)
                    {
                        beginIdx = i - textLen;

                        // On the last character the count goes up by one so that this character
                        // stays in this row, even when it also caused the overflow.
                        if (i == len - 1)
                        {
                            ++textLen;
                        }

                        list.Add(str.Substring(beginIdx, textLen) + string.Empty);
                        textLen = 0;
                        // The width restarts at zero after a cut, so the character that caused the
                        // cut adds nothing to the next row's width; after the first row, Hangul
                        // rows hold 19 characters.
                        tmp = 0f;
                    }
                }

                return list;
            }
        }
        
        /// <summary>
        /// One display row: the source message, the row's position within that message and its
        /// text.
        /// </summary>
        public class Item
        {
            public GuildChatList.Item info;
            public int rowNum;
            public string row;

            public Item(GuildChatList.Item info, int rowNum, string row)
            {
                this.info = info;
                this.rowNum = rowNum;
                this.row = row;
            }

            //물약요청
            public Item(GuildChatList.Item info, int rowNum)
            {
                // Used for potion rows; row stays null.
                this.info = info;
                this.rowNum = rowNum;
            }
        }
    }
}
