/* Stand-in for COM's class activation (ole32.dll), which this machine lacks. Mono creates a
   class by id through CoCreateInstance; here that asks the factory that a test or the client
   stand-in has set with SetClassFactory, instead of the system's class registrations. */
#include <stddef.h>
#include <stdint.h>

#define S_OK 0
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)

/* Answers an IUnknown pointer for the class id, or null when it has no such class. */
typedef void *(*ClassFactory)(const void *clsid);

static ClassFactory factory;

void SetClassFactory(ClassFactory newFactory)
{
    factory = newFactory;
}

int32_t CoCreateInstance(const void *clsid, void *outer, uint32_t context, const void *iid, void **object)
{
    *object = factory != NULL ? factory(clsid) : NULL;
    return *object != NULL ? S_OK : REGDB_E_CLASSNOTREG;
}
