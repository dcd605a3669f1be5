// Stand-in for the host environment: the host's utility classes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Utilities
{
    public class LList<T> : List<T>
    {
    }

    public static class ReflectionHelper
    {
        public static bool CheckImplementsInterface(object obj, string stInterfaceFullName)
        {
            return obj.GetType().GetInterfaces().Any(type => type.FullName == stInterfaceFullName);
        }
    }

    public interface IUniqueIdGenerator
    {
        void Reset();

        long GetNext(bool bMarkAsUsed);

        void Use(long nId);

        bool IsUsed(long nId);

        void RestoreFromString(string st);

        string StoreToString();
    }

    /// <summary>
    /// Hands out ids that are not used yet, counting up from 1.
    /// </summary>
    public class DefaultUniqueIdGenerator : IUniqueIdGenerator
    {
        private readonly HashSet<long> _setUsed = new HashSet<long>();

        public void Reset()
        {
            _setUsed.Clear();
        }

        public long GetNext(bool bMarkAsUsed)
        {
            long nId = 1;
            while (_setUsed.Contains(nId))
            {
                nId++;
            }
            if (bMarkAsUsed)
            {
                _setUsed.Add(nId);
            }
            return nId;
        }

        public void Use(long nId)
        {
            _setUsed.Add(nId);
        }

        public bool IsUsed(long nId)
        {
            return _setUsed.Contains(nId);
        }

        public void RestoreFromString(string st)
        {
            Reset();
            foreach (string stId in st.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                _setUsed.Add(long.Parse(stId));
            }
        }

        public string StoreToString()
        {
            return string.Join(",", _setUsed.OrderBy(nId => nId));
        }
    }
}
