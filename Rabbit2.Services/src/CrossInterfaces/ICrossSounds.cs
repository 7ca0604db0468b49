/*
 * Sound contract: register a file under a key with PrepareSound, then Play that key.
 */
using System;

namespace Rabbit2.Services.CrossInterfaces
{
    public interface ICrossSounds
    {
        void Initialize();
        void PrepareSound(string key, String fileName);
        void Play(string key);
    }
}
