/*
 * Extends the parsed avatar id with per-category part-name suffixes, an enum view of the category
 * and a two-byte encoding of the item and colour ids. The mascot loader reads its sex, category,
 * id and colour to build an image file name.
 */
using System;
using UnityEngine;

namespace Academy.CharacterAvatar
{
    [Serializable]
    public class AvatarData : AvatarID
    {
        public const int AvatarTexPartsMax = 23;

        /// <summary>
        /// The row index is the category id. There are 20 rows, so GetAvatarPartsNames accepts only
        /// ids 0 to 19.
        /// </summary>
        private readonly string[][] avatar_name_list = {
                new string[] { null },
                new string[] { null },
                new string[] { null, "_back" },
                new string[] { null },
                new string[] { null, "_shadow" },
                new string[] { null },
                new string[] { null, "_shadow" },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
                new string[] { null },
        };

        public AvatarData()
        { }

        public AvatarData(string resource_id)
            : base(resource_id)
        { }

        public int avatar_sex {
            set { _sex = value; }
            get { return _sex; }
        }

        public bool avatar_active
        {
            get
            {
                // An avatar is inactive when avatar_id is negative, as with the -1 that the base
                // two-argument constructor sets.
                int is_active = (avatar_id < 0) ? 0 : 1;

                return (is_active != 0);
            }
        }

        public EquipCategory avatar_category
        {
            get { return (EquipCategory)avatar_category_id; }
        }

        public string[] GetAvatarPartsNames()
        {
            return avatar_name_list[avatar_category_id];
        }

        public byte[] Getbytes()
        {
            // Convert.ToByte throws OverflowException unless both ids lie in 0 to 255, so an
            // inactive avatar (id -1) cannot be encoded.
            byte[] req_data = new byte[] { Convert.ToByte(avatar_id), Convert.ToByte(avatar_color_id) };
            return req_data;
        }
    }
}
