/*
 * Keeps a two-way mapping between sub items and group objects, kept separately for each group
 * name. _hashSub2Group maps a sub to a table of group name to the group object it currently
 * belongs to. _hashGroup2Sub maps a group name to a Group2SubNo table of group No to the list of
 * its subs. Every edit must update both sides. Group objects are keyed by their No, so two objects
 * with the same No count as one. Looking up an unknown group name creates and stores an empty
 * table for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrarix.Kernel.Collections
{
    /// <summary>
    /// 组的集合
    /// </summary>
    internal class Group2SubNo<TSub> : Hashtable<int, List<TSub>>
    {
        /// <summary>
        /// 增加子对象
        /// </summary>
        /// <param name="no"></param>
        /// <param name="subId"></param>
        public void AddSubObject(int no, TSub subId)
        {
            // A null list means this No has no subs yet, so the list is created and stored before
            // the add.
            List<TSub> lstSubId = this[no];
            if (lstSubId == null)
            {
                lstSubId = new List<TSub>();
                this[no] = lstSubId;
            }
            lstSubId.Add(subId);
        }

        /// <summary>
        /// 获取子对象
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public List<TSub> GetSubObjects(int no)
        {
            // Gives null when the No has no list, which RemoveGroupObject turns into an empty
            // list.
            return this[no];
        }

        /// <summary>
        /// 在所包含的子元素删除之后调整
        /// </summary>
        /// <param name="no"></param>
        public void AdjustAfterSubDeleted(int no, Hashtable<TSub, GroupCollection> hashSub2Group)
        {
            // Keeps only the subs still present in hashSub2Group, which the caller has already
            // cleared of deleted subs.
            if (!this.ContainsKey(no)) return;
            List<TSub> lstSubId = this[no];
            // A stored null list is dropped outright.
            if (null == lstSubId)
            {
                Remove(no);
                return;
            }


            List<TSub> lstNew = new List<TSub>();
            foreach (TSub subId in lstSubId)
            {
                if (hashSub2Group.ContainsKey(subId))
                {
                    lstNew.Add(subId);
                }
            }

            //组建之后还剩余元素，则替换
            if (lstNew.Count <= 0)
            {
                // When no sub survives, the No itself is removed, so ContainsGroup turns false for
                // it.
                Remove(no);
            }
            else if (lstNew.Count < lstSubId.Count)
            {
                // Replaced only when something was dropped; e.g. [a,b,c] with b deleted becomes
                // [a,c], while an unchanged list stays in place.
                this[no] = lstNew;
            }

        }

    }


    /// <summary>
    /// 分组集合,简单表样式
    /// </summary>
    internal class GroupCollection : Hashtable<string, object>
    {

    }



    /// <summary>
    /// 对象组的映射
    /// </summary>
    public class ObjectGroupMapping<TGroup, TSub> where TGroup:class,INoObject
    {
        /// <summary>
        /// Per sub: group name to the group object it belongs to under that name, so a sub has at
        /// most one group object per name.
        /// </summary>
        Hashtable<TSub, GroupCollection> _hashSub2Group = new Hashtable<TSub, GroupCollection>();
        /// <summary>
        /// Per group name: group No to its subs, the reverse of _hashSub2Group.
        /// </summary>
        Hashtable<string, Group2SubNo<TSub>> _hashGroup2Sub = new Hashtable<string, Group2SubNo<TSub>>();

        /// <summary>
        /// 获取组的 No对应子元素的映射
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private Group2SubNo<TSub> GetGroup2SubNo(string name)
        {
            // Creates the per-name table on first use, so even queries for an unknown name leave
            // an empty entry behind.
            Group2SubNo<TSub> hashGroup2SubNo = _hashGroup2Sub[name];
            if (hashGroup2SubNo != null) return hashGroup2SubNo;


            hashGroup2SubNo = new Group2SubNo<TSub>();
            _hashGroup2Sub[name] = hashGroup2SubNo;
            return hashGroup2SubNo;
        }

        #region 构建对象的分级隶属关系

        /// <summary>
        /// 增加子对象
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="groupObject"></param>
        /// <param name="subObject"></param>
        public void AddSubObject(string groupName, TGroup groupObject, TSub subObject)
        {
            // The sub side is set up first; a sub seen for the first time gets a fresh name table.
            GroupCollection hashGroup = _hashSub2Group[subObject];
            if (null == hashGroup)
            {
                hashGroup = new GroupCollection();
                _hashSub2Group[subObject] = hashGroup;
            }

            // Adding a sub to a second object under the same name replaces the first in this
            // table, and the sub is taken out of the old object's sub list.
            TGroup oldGroup = hashGroup[groupName] as TGroup;
            // Compared by No, so re-adding a sub to the same group skips this removal, and the sub
            // is then appended to that group's list a second time.
            if (oldGroup != null && oldGroup.No != groupObject.No)
            {
                Group2SubNo<TSub> oldGroup2SubNo = GetGroup2SubNo(groupName);
                List<TSub> oldSubs = oldGroup2SubNo.GetSubObjects(oldGroup.No);
                if (oldSubs != null)
                {
                    oldSubs.RemoveAll(s => Equals(s, subObject));
                    // An emptied old group loses its No entry entirely, as AdjustAfterSubDeleted
                    // does.
                    if (oldSubs.Count == 0) oldGroup2SubNo.Remove(oldGroup.No);
                }
            }
            hashGroup[groupName] = groupObject;//设置子元素属于某个group的某个元素

            // The reverse side is updated last, appending the sub under the new group's No.
            GetGroup2SubNo(groupName).AddSubObject(groupObject.No, subObject);
        }


        /// <summary>
        /// 移除子元素集合
        /// </summary>
        /// <param name="subObjects"></param>
        public void RemoveSubObjects(List<TSub> subObjects)
        {
            // Gathers, per group name, the group objects that are losing subs, before the sub
            // entries are deleted.
            Hashtable<string, HashSet<TGroup>> hashGroup2Nos = new Hashtable<string, HashSet<TGroup>>();
            foreach (TSub subObject in subObjects)
            {
                GroupCollection hashGroup = _hashSub2Group[subObject];
                if (null != hashGroup)
                {
                    foreach (string groupName in hashGroup.Keys)
                    {
                        HashSet<TGroup> setGroupObject = hashGroup2Nos[groupName];
                        if (null == setGroupObject)
                        {
                            setGroupObject = new HashSet<TGroup>();
                            hashGroup2Nos[groupName] = setGroupObject;
                        }
                        setGroupObject.Add(SystemHelper.CastObject<TGroup>(hashGroup[groupName]));
                    }
                }
            }


            foreach (TSub subObject in subObjects)
            {
                // Subs leave _hashSub2Group before any group list is adjusted, because
                // AdjustAfterSubDeleted keeps exactly the subs still found there.
                _hashSub2Group.Remove(subObject);
            }

            foreach (string groupName in hashGroup2Nos.Keys)
            {
                Group2SubNo<TSub> hashGroup2No = GetGroup2SubNo(groupName);
                foreach (TGroup groupObject in hashGroup2Nos[groupName])
                {
                    // Only groups touched by the removed subs are rebuilt; e.g. removing s1 from
                    // group 7 under name "A" turns its [s1,s2] into [s2].
                    hashGroup2No.AdjustAfterSubDeleted(groupObject.No, _hashSub2Group);
                }
            }
        }

        /// <summary>
        /// 移除一个group总体对象
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="groupObject"></param>
        public void RemoveGroupObject(string groupName, TGroup groupObject, bool deleteSubObject = false)
        {
            // When the group has no subs an empty list is used in both branches.
            List<TSub> subObjects = GroupToSub(groupName, groupObject) ?? new List<TSub>();
            // With deleteSubObject the subs are removed under every group name they belong to, not
            // only this one, and the adjustment step then drops this group's emptied entry.
            if (deleteSubObject)
            {
                RemoveSubObjects(subObjects);
            }
            else
            {
                // Otherwise the subs stay in the mapping and lose only their link under this name.
                foreach (TSub subObject in subObjects)//先找到所有的子元素
                {
                    // Each listed sub is expected to have a name table, as AddSubObject creates
                    // one whenever it records a sub.
                    _hashSub2Group[subObject].Remove(groupName);
                }

                // The group's No entry is dropped after its subs are unlinked.
                GetGroup2SubNo(groupName).Remove(groupObject.No);
            }
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            // Both directions are cleared together so neither keeps entries the other lacks.
            _hashSub2Group.Clear();
            _hashGroup2Sub.Clear();
        }

        #endregion

        #region 查询

        /// <summary>
        /// 组查子元素
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="groupObject"></param>
        /// <returns></returns>
        public List<TSub> GroupToSub(string groupName, TGroup groupObject)
        {
            // Gives null when the group has no subs under this name.
            return GetGroup2SubNo(groupName).GetSubObjects(groupObject.No);
        }

        /// <summary>
        /// 子元素查询Group对象
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="subObject"></param>
        /// <returns></returns>
        public TGroup SubToGroup(string groupName, TSub subObject)
        {
            GroupCollection hashGroup = _hashSub2Group[subObject];
            if (hashGroup != null)
            {
                return SystemHelper.CastObject<TGroup>(hashGroup[groupName]);
            }
            return SystemHelper.NullObject<TGroup>();
        }


        /// <summary>
        /// 是否包含某个组-组映射
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="groupObject"></param>
        /// <returns></returns>
        public bool ContainsGroup(string groupName, TGroup groupObject)
        {
            // Keyed by No, so any group object carrying that No matches.
            return GetGroup2SubNo(groupName).ContainsKey(groupObject.No);
        }

        /// <summary>
        /// 是否包含某个子对象-组映射
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="subObject"></param>
        /// <returns></returns>
        public bool ContainsSub(string groupName, TSub subObject)
        {
            // True only when the sub belongs to an object under this group name.
            GroupCollection hashGroup = _hashSub2Group[subObject];
            return hashGroup != null && hashGroup.ContainsKey(groupName);
        }

        /// <summary>
        /// 枚举某个对象组的Nos
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public List<int> EnumGroupObjectNos(string groupName)
        {
            // Lists every group No that has an entry under this name, in the table's key
            // enumeration order.
            Group2SubNo<TSub> hashGroup2No = GetGroup2SubNo(groupName);
            List<int> nos = new List<int>();
            foreach (int no in hashGroup2No.Keys)
            {
                nos.Add(no);
            }
            return nos;
        }

        #endregion
    }
}
