/*
 * Holds one platform's configured users and hands them out. Load indexes every user with a
 * non-blank id and adds it to an available pool. GetUser returns a user by id, and GetRandomUser
 * draws at random; both take the user out of the pool so it is not handed out twice. When an id is
 * unknown or the pool is empty, a shared default user is returned. Load is meant to run once,
 * because each call appends to the pool again.
 */
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class Platform
    {
        public readonly PlatformConfig config;
        public StudentSourceInstance studentSource;
        private readonly Dictionary<string, PlatformUser> userIDDict = new();
        private readonly List<PlatformUser> available = new();
        private readonly PlatformUser defaultUser = new PlatformUser { id = "default_user" };

        public Platform(PlatformConfig config)
        {
            this.config = config;
        }

        public void Load()
        {
            foreach (var user in config.users)
            {
                if(string.IsNullOrWhiteSpace(user.id)) continue;
                // With duplicate ids the dictionary keeps the last entry, while available holds
                // every copy.
                userIDDict[user.id] = user;
                available.Add(user);
            }
        }

        public PlatformUser GetUser(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                // Blank ids yield null, while unknown ids yield defaultUser below.
                return null;
            }

            if (userIDDict.TryGetValue(id, out var user))
            {
                // Taking a named user out of the pool keeps GetRandomUser from giving it away
                // again.
                available.Remove(user);
                return user;
            }
            return defaultUser;
        }

        public PlatformUser GetRandomUser()
        {
            if (available.Count == 0)
            {
                return defaultUser;
            }
            // The int overload of Random.Range excludes the maximum, so idx is always a valid
            // index.
            int idx = UnityEngine.Random.Range(0, available.Count);
            var user = available[idx];
            available.RemoveAt(idx);
            return user;
        }
    }
}
