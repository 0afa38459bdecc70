/*
 * Contract for an object that registers itself as a service when asked.
 */
using UnityEngine;

public interface IService {
    void RegisterService();
}
