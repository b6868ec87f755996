/*
 * Data-transfer types for a community circle: a device, its manager, member users and member
 * devices, each carrying a list of rules. The only rule the code interprets is the privacy rule,
 * and member privacy defaults to true unless such a rule says otherwise. A circle's FormatUsers
 * and FormatNemos flatten its member wrappers into plain profile and device lists. They copy the
 * resolved privacy flag onto each item as they go.
 */
using System;
using System.Collections.Generic;

namespace VellaLix.Module.RestAPI
{
    public class CommunityGalvelio
    {
        public UserDevice galvelio;
        public IList<CommunityRules> rules;
        public string galvelioNumber;
        public string displayName;
        public string adminDisplayName;
    }

    public class CommunityUserProfile
    {
        public string id;
        public UserProfile user;
        public List<CommunityRules> rules;

        /// <summary>
        /// Privacy is true when rules is null or empty, or when no rule matches. Otherwise the
        /// first privacy rule's authValue wins and later ones are ignored. For example, rules
        /// [PRIVACY=false, PRIVACY=true] gives false.
        /// </summary>
        public bool hasPrivacy()
        {
            bool privacy = true;
            if (rules != null)
            {
                foreach (CommunityRules rule in rules)
                {
                    if (rule.isPrivacyRule())
                    {
                        privacy = rule.authValue;
                        break;
                    }
                }
            }
            return privacy;
        }
    }

    public class CommunityUserDevice
    {
        public string id;
        public UserDevice galvelio;
        public List<CommunityRules> rules;


        /// <summary>
        /// Uses the same first-match rule as CommunityUserProfile.hasPrivacy, defaulting to true
        /// when there is no privacy rule. Being virtual, a subclass can change how device privacy
        /// is resolved.
        /// </summary>
        public virtual bool hasPrivacy()
        {
            bool privacy = true;
            if (rules != null)
            {
                foreach (CommunityRules rule in rules)
                {
                    if (rule.isPrivacyRule())
                    {
                        privacy = rule.authValue;
                        break;
                    }
                }
            }
            return privacy;
        }
    }

    public class CommunityUser
    {
        public UserProfile user;
        public IList<CommunityRules> rules;
    }

    public class CommunityRules
    {
        public const string COMMUNITY_RULES = "CommunityRules";
        public const string PRIVACY_RULE = "PRIVACY";
        public string id;
        public String authName;
        public bool authValue;

        /// <summary>
        /// A null authName never matches. The comparison ignores case under the current culture, so
        /// "privacy" and "Privacy" both count as the privacy rule.
        /// </summary>
        public bool isPrivacyRule()
        {
            return authName != null && authName.Equals(PRIVACY_RULE, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    public class CommunityGalvelioCircle
    {
        public long id { get; set; }
        public UserDevice galvelio { get; set; }
        public UserProfile manager { get; set; }
        public List<CommunityUserProfile> users { get; set; }
        public List<CommunityUserDevice> nemos { get; set; }

        /// <summary>
        /// Returns null when users is null and an empty list when users is empty. Otherwise it
        /// keeps member order and sets each profile's privacy from its wrapper's rules before
        /// adding it.
        /// </summary>
        public List<UserProfile> FormatUsers()
        {
            List<UserProfile> formatArr = null;
            if (users != null)
            {
                // Capacity equals the member count, since exactly one entry is added per member.
                formatArr = new List<UserProfile>(users.Count);
                UserProfile model;
                foreach (CommunityUserProfile tmpModel in users)
                {
                    model = tmpModel.user;
                    model.privacy = tmpModel.hasPrivacy();
                    formatArr.Add(model);
                }
            }
            return formatArr;
        }

        /// <summary>
        /// Returns null when nemos is null, and writes privacy onto the UserDevice instances held
        /// by nemos. A member whose galvelio is null throws.
        /// </summary>
        public List<UserDevice> FormatNemos()
        {
            List<UserDevice> formatArr = null;
            if (nemos != null)
            {
                formatArr = new List<UserDevice>(nemos.Count);
                UserDevice model;
                foreach (CommunityUserDevice tmpModel in nemos)
                {
                    model = tmpModel.galvelio;
                    model.privacy = tmpModel.hasPrivacy();
                    formatArr.Add(model);
                }
            }
            return formatArr;
        }
    }

}
