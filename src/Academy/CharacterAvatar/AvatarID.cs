using System;

namespace Academy.CharacterAvatar
{
    [Serializable]
    public class AvatarID
    {
        /// <summary>
        /// These three plus _sex make up the resource id; their digit widths are fixed by
        /// GetResourceID and SetResourceID.
        /// </summary>
        public int avatar_category_id;
        public int avatar_id;
        public int avatar_color_id;

        protected int _sex;

        public AvatarID()
        { }

        /// <summary>
        /// Constructor. Avatar type is active === false.
        /// </summary>
        public AvatarID(int sex, int in_avatar_category_id)
        {
            _sex = sex;
            avatar_category_id = in_avatar_category_id;
            avatar_id = -1;
            avatar_color_id = 0;
        }

        /// <summary>
        /// resource id から生成.
        /// </summary>
        /// <param name="resource_id">Resource_id.</param>
        public AvatarID(string resource_id)
        {
            SetResourceID(resource_id);
        }

        /// <summary>
        /// Gets a value indicating whether this instance of AvatarID set resource_id or not.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        public bool active
        {
            get {
                return (avatar_id < 0) ? false : true;
            }
        }

        /// <summary>
        /// Layout: 1 sex digit, 2 category, 3 id, 2 colour, e.g. sex 1, category 12, id 5, colour 3
        /// gives "11200503". Values wider than their field are printed whole and break the fixed
        /// layout.
        /// </summary>
        public string GetResourceID()
        {
            if (!active) {
                return null;
            }

            return string.Format("{0:0}{1:00}{2:000}{3:00}"
                                 , _sex
                , avatar_category_id
                , avatar_id
                , avatar_color_id
            );
        }

        /// <summary>
        /// Expects at least 8 digits in the layout of GetResourceID; shorter strings throw
        /// ArgumentOutOfRange, non-digits throw FormatException, and extra characters are ignored.
        /// </summary>
        public void SetResourceID(string id)
        {
            _sex = Int32.Parse(id.Substring(0, 1));
            avatar_category_id = Int32.Parse(id.Substring(1, 2));
            avatar_id = Int32.Parse(id.Substring(3, 3));
            avatar_color_id = Int32.Parse(id.Substring(6, 2));
        }
    }
}
